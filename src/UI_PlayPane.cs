/*
 * Holds references for a play pane's tabs and a nested play-mode tab description; its Start does
 * nothing.
 */
using UnityEngine;
using UnityEngine.PlayerLoop;

public class UI_PlayPane : MonoBehaviour
{
    public GameObject tabButtonAsset;
    public UI_TabGroup tabGroup;
    public Transform tabRoot;

    private void Start()
    {
    }

    public class PlayModeTab
    {
        public GameObject tabAsset;

        public bool useCustomTabButton;
        public GameObject tabButtonAsset;
    }


}
