/*
 * Sets animator bools from one "name:value" string, so a single string argument carries both
 * parts.
 */
using UnityEngine;

public class UT_SimpleAnimatorController : MonoBehaviour
{
	private Animator animator;
	private void Start()
	{
		animator = GetComponent<Animator>();
		if(animator == null)
		{
			return;
		}

		animator.keepAnimatorStateOnDisable = true;
	}

	public void SetAnimatorBool(string s)
	{
		if (animator == null)
		{
			return;
		}

		// "isOpen:true" splits into "isOpen" and "true"; bool.Parse then needs true or false.
		string[] t = s.Split(":");

		animator.SetBool(t[0], bool.Parse(t[1]));
	}
}
