/*
 * On enable, keeps the object active only when the flag is set, or only when it is unset if
 * hideIfTrue is on.
 */
using UnityEngine;

public class UT_FlagToggle : MonoBehaviour
{
    public string flag;
    public bool hideIfTrue;
    private void OnEnable()
    {
        if (hideIfTrue)
        {
            gameObject.SetActive(!CL_GameManager.HasActiveFlag(flag));
        }
        else
        {
            gameObject.SetActive(CL_GameManager.HasActiveFlag(flag));
        }
    }
}
