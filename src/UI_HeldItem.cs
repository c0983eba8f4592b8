/*
 * Makes the object follow the OS cursor. On enable it snaps to mousePosition rounded to even
 * values, so 13.4 becomes 14. LateUpdate then eases it deltaTime*10 of the way each frame.
 */
using UnityEngine;

public class UI_HeldItem : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
    }

    private void OnEnable()
    {
        Vector3 mPos = OS_Manager.mousePosition;
        mPos.x = Mathf.Round(mPos.x / 2f) * 2f;
        mPos.y = Mathf.Round(mPos.y / 2f) * 2f;
        transform.position = mPos;
    }

    void LateUpdate()
    {
        Vector3 mPos = Vector3.Lerp(transform.position, OS_Manager.mousePosition, Time.deltaTime * 10f);
        transform.position = mPos;
    }
}
