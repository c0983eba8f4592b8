/*
 * Owns one shared Drawing command builder: LateUpdate disposes it each frame and starts a new one
 * aimed at the main camera, and any extra instance destroys its own component.
 */
using UnityEngine;
using Drawing;

public class CL_DebugView : MonoBehaviour
{
	/// <summary> True if the %debug script has been initialized </summary>
	public static bool initialized = false;

	/// <summary> singleton </summary>
	public static CL_DebugView instance;

	public static CommandBuilder draw;

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
			draw = DrawingManager.GetBuilder(true);
			return;
		}

		Destroy(this);
	}

	void Update()
	{

	}
	private void LateUpdate()
    {
		draw.Dispose();
		draw = DrawingManager.GetBuilder(true);
		draw.cameraTargets = new Camera[] { Camera.main };
	}

	/// <summary>
	/// Lasts only until the next LateUpdate, which resets the target to the main camera.
	/// </summary>
	public static void SetCameraTarget(Camera camera)
    {
		draw.cameraTargets = new Camera[] { camera };
    }
}
