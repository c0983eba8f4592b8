/*
 * Component whose Start and Update are empty, so it does nothing at runtime.
 */
using Steamworks.Data;
using UnityEngine;

public class RunManager : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
