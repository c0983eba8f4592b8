/*
 * Free-flying debug camera toggled by the 'freecam' console command, which is registered as a
 * cheat. While active, each frame reads the input manager's Move, Fly and Look vectors, eases
 * position and rotation toward them, and uses the scroll wheel to tune speed, turn speed or field
 * of view. Toggling copies the main camera's pose and switches this camera and its audio listener
 * on or off.
 */
using System;
using UnityEngine;

public class DebugCameraController : MonoBehaviour
{

	public float speed = 10.0f;

    float turnSpeed = 1.0f;

    private Vector3 targetRotation;
	private Vector3 targetMovement;
	Camera cam;

	bool active = false;

	// Use this for initialization
	void Start () {
		cam = GetComponent<Camera> ();

		// Registration goes through the static console, so the console must already have woken for
		// freecam to exist.
		CommandConsole.AddCommand("freecam", ToggleActive);
    }

    void Update()
    {
        if(!active)
        {
            return;
        }
        float f = Input.GetAxis("Mouse ScrollWheel");
        // Scroll feeds turn speed with Left Alt (clamped 0 to 100), field of view with Left Shift,
        // and otherwise movement speed (floored at 0).
        if (Input.GetKey(KeyCode.LeftAlt))
        {
            turnSpeed = Mathf.Clamp(turnSpeed + f * Time.deltaTime * 100, 0, 100f);
        } else if (Input.GetKey(KeyCode.LeftShift))
        {
            cam.fieldOfView += f * Time.deltaTime * 10000f;
        } else
        {
            speed = Mathf.Max(speed + (f) * 1000f * Time.deltaTime, 0);
        }

        Vector3 movement = new Vector3(InputManager.GetVector("Move").vector.x, InputManager.GetVector("Move").vector.y, 0);
        Vector3 flat = transform.forward * movement.y + transform.right * movement.x;
        flat += Vector3.up * InputManager.GetVector("Fly").vector.y;
        // Keeps combined input at unit length: Move (1,1) plus Fly 1 has length about 1.73 and is
        // scaled down to 1.
        flat = Vector3.ClampMagnitude(flat, 1f);
        // Velocity eases toward the input at 4 times deltaTime per frame, so the camera drifts to
        // a stop after input ends.
        targetMovement = Vector3.Lerp(targetMovement, flat, Time.deltaTime * 4f);
        transform.position += targetMovement * Time.deltaTime * speed;

		Vector2 input = new Vector2(InputManager.GetVector("Look").vector.x, InputManager.GetVector("Look").vector.y) 
			* SettingsManager.settings.mouseSensitivity * turnSpeed;
        // Pitch and yaw accumulate in targetRotation, and the transform eases toward it at 2 times
        // deltaTime.
        targetRotation = new Vector3(targetRotation.x - input.y, targetRotation.y + input.x, 0f);
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(targetRotation), Time.deltaTime * 2f);
    }

    /// <summary>
    /// No argument flips the state, a parsable bool sets it, and anything else logs and changes
    /// nothing. The pose is copied from the main camera on both enabling and disabling.
    /// </summary>
    public void ToggleActive(string[] args)
    {
        if (args.Length == 0)
        {
            active = !active;

        }
        else
        {
            if (bool.TryParse(args[0], out bool test))
            {
                active = Convert.ToBoolean(args[0]);
            }
            else
            {
                CommandConsole.Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false).");
                return;
            }
        }
        CL_GameManager.gMan.freecam = active;
        cam.enabled = active;
        GetComponent<AudioListener>().enabled = active;

        transform.position = Camera.main.transform.position;
        transform.rotation = Camera.main.transform.rotation;
        CommandConsole.Log("Free Camera set to " + active);
    }
}
