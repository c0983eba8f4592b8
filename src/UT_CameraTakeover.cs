/*
 * Moves the local player's camera onto this object's position, rotation and field of view while a
 * takeover is active. TakeoverCamera locks the player and sets the flag that Update reads.
 * EndTakeover clears the flag and unlocks the player. Start must run before either call, since it
 * caches the player and camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class UT_CameraTakeover : MonoBehaviour
{
	ENT_Player player;
    Camera cam;
    public bool isTakingOver = false;

    public float speed = 5;
	public float fov = 90;
	bool active;

	public UnityEvent activateEvent;
	public UnityEvent deactivateEvent;

	void Start()
    {
		player = CL_GameManager.gMan.localPlayer;
		cam = player.cam;
    }

    void Update()
    {
		if (CL_GameManager.gMan.isPaused) { return; }

		if (active)
        {
			// Each unpaused frame closes a Time.deltaTime * speed share of the gap, e.g. about
			// 1/12 per frame at speed 5 and 60 fps, so the camera approaches the target without
			// landing on it exactly.
			cam.transform.position = Vector3.Lerp(cam.transform.position, transform.position, Time.deltaTime * speed);
			cam.transform.rotation = Quaternion.Lerp(cam.transform.rotation, transform.rotation, Time.deltaTime * speed);
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, fov, Time.deltaTime * speed);
		}
	}

	public void TakeoverCamera()
    {
		player.Lock();
		active = true;
		activateEvent.Invoke();
		isTakingOver = true;
	}

	public void EndTakeover()
	{
		active = false;
		deactivateEvent.Invoke();
		isTakingOver = false;
		player.UnLock();
	}

	/// <summary>
	/// Blends the camera from this transform back to the player's camera target over about 1/speed
	/// seconds, e.g. 0.2 s at speed 5, and then unlocks the player.
	/// </summary>
	IEnumerator LerpBack()
    {
		float timer = 0;
		while(timer < 1)
        {
			timer += Time.deltaTime * speed;
			cam.transform.position = Vector3.Lerp(transform.position, player.GetCameraTargetPosition(), timer);
			cam.transform.rotation = Quaternion.Lerp(transform.rotation, player.GetCameraTargetRotation(), timer);
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, player.GetCurrentFOV(), timer);
			yield return new WaitForEndOfFrame();
		}

		isTakingOver = false;
		player.UnLock();
	}
}
