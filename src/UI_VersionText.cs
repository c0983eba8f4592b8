using TMPro;
using UnityEngine;

public class UI_VersionText : MonoBehaviour
{
    public string append;
    private void Awake()
    {
        string versionString = $"[{Application.productName.ToLower()}-{Application.version}] {append}";

#if UNITY_EDITOR
        versionString += " [editor]";
#elif UNITY_STANDALONE
        versionString += " [steam]";
#else
        versionString += " [n/a]";
#endif
        GetComponent<TMP_Text>().text = versionString;
    }
}
