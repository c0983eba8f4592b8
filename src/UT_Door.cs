using UnityEngine;
using UnityEngine.Events;
using Drawing;

/// <summary>
/// An general utility script for things like doors, objects that open into others, objects that move or swivel back and forth.
/// Incorporates animation curves and events.
/// Not designed to work well with colliders however.
/// </summary>
public class UT_Door : MonoBehaviourGizmos
{
	public bool startOpen = true;
	bool open;
	bool active;

    public enum UseSpace
    {
		/// <summary>
		/// Uses the local coordinates of this object.
		/// </summary>
		Local,

		/// <summary>
		/// Movement will be based on the object's forward and right.
		/// </summary>
		LocalRelativeToSelf,

		/// <summary>
		/// Uses the points supplied directly and ignores this objects coordinates.
		/// </summary>
		World
	}
	public UseSpace space;

	public Vector3 move = Vector3.zero;
	public Vector3 rotate = Vector3.zero;
	public float moveSpeed = 1;
	public float rotateSpeed = 1;

	/// <summary>
	/// latched makes finishEvent fire only once per Open or Close, when lerpAmount reaches an end.
	/// </summary>
	bool latched = true;
	Vector3 startPos;
	Vector3 endPos;
	Quaternion startRot;
	Quaternion endRot;

	public bool useCurve;
	public AnimationCurve animationCurve;
	public UnityEvent openEvent;
	public UnityEvent closeEvent;
	public UnityEvent finishEvent;
	public AudioClip openClip;
	public AudioClip closeClip;
	AudioSource aud;
	float lerpAmount;

	void Start()
    {
		aud = GetComponent<AudioSource>();
		CalculateMovement();
		// open starts false, so Close returns early here: a closed door starts at rest with no
		// closeEvent or sound, while startOpen plays openEvent and the clip and moves from the
		// start point.
		if (startOpen) { Open(); }
		else { Close(); }
    }
	void FixedUpdate()
    {
		if (CL_GameManager.gMan.isPaused) { return; }

		if (open)
        {
			// lerpAmount stays within 0 to 1. With moveSpeed 1 a full travel takes 1 s, and with
			// 0.5 it takes 2 s.
			lerpAmount = Mathf.Clamp01(lerpAmount + Time.fixedDeltaTime * moveSpeed);
			if(lerpAmount >= 1 && !latched)
            {
				latched = true;
				finishEvent.Invoke();

			}
		}
        else
        {
			lerpAmount = Mathf.Clamp01(lerpAmount - Time.fixedDeltaTime * moveSpeed);
			if (lerpAmount <= 0 && !latched)
			{
				latched = true;
				finishEvent.Invoke();
			}
		}

		// LerpUnclamped lets curve values outside 0 to 1 overshoot past the start or end point.
		float multiplier = useCurve ? animationCurve.Evaluate(lerpAmount) : lerpAmount;
		// Only World moves the world position; Local and LocalRelativeToSelf store and set
		// localPosition.
		if(space == UseSpace.World)
        {
			transform.position = Vector3.LerpUnclamped(startPos, endPos, multiplier);
			transform.rotation = Quaternion.SlerpUnclamped(startRot, endRot, multiplier);
        }
        else
        {
			transform.localPosition = Vector3.LerpUnclamped(startPos, endPos, multiplier);
			transform.localRotation = Quaternion.SlerpUnclamped(startRot, endRot, multiplier);
		}

	}

	/// <summary>
	/// Open the door and invoke events.
	/// </summary>
	public void Open()
	{
		if (open) { return; }
		open = true;
		active = true;
		openEvent.Invoke();
		latched = false;
		if (openClip != null)
		{
			if (aud != null)
			{
				aud.clip = openClip;
				aud.Play();
			}
			else
			{
				AudioManager.PlaySound(openClip, transform.position);
			}
		}
	}

	/// <summary>
	/// Close the door and invoke events.
	/// </summary>
	public void Close()
	{
		if (!open) { return; }
		open = false;
		active = true;
		closeEvent.Invoke();
		latched = false;
		if (closeClip != null)
		{
			if (aud != null)
			{
				aud.clip = closeClip;
				aud.Play();
			}
			else
			{
				AudioManager.PlaySound(closeClip, transform.position);
			}
		}
	}

	/// <summary>
	/// Toggle the open state of the door.
	/// </summary>
	public void Toggle()
	{
		if (open) { Close(); }
		else { Open(); }
	}

	/// <summary>
	/// Set a new open move.
	/// </summary>
	public void SetNewOpen(Vector3 newMove)
    {
		// The new end is relative to the stored start and in the same space, and it applies from
		// the next FixedUpdate, even mid-move.
		endPos = startPos + newMove;
    }

	/// <summary>
	/// Captures the current transform as the start, so calling it mid-motion rebases the whole
	/// path.
	/// </summary>
	public void CalculateMovement()
    {
		if(space == UseSpace.Local)
        {
			startPos = transform.localPosition;
			endPos = startPos + move;
			startRot = transform.localRotation;
			endRot = startRot * Quaternion.Euler(rotate);
		}
		else if(space == UseSpace.LocalRelativeToSelf)
        {
			startPos = transform.localPosition;
			// move.x runs along right, move.y along forward and move.z along up, using the axes at
			// the moment this runs.
			Vector3 worldDir = transform.forward * move.y + transform.right * move.x + transform.up * move.z;
			if (transform.parent != null) { worldDir = transform.parent.InverseTransformVector(worldDir); }
			endPos = startPos + worldDir;
			startRot = transform.localRotation;
			endRot = startRot * Quaternion.Euler(rotate);
		}
        else
        {
			startPos = transform.position;
			endPos = startPos + move;
			startRot = transform.rotation;
			endRot = startRot * Quaternion.Euler(rotate);
		}
    }

	void OnInspectorUpdate()
	{
		// Do not recalculate while the game is playing
		if (Application.isPlaying) return;

		CalculateMovement();
	}

    public override void DrawGizmos()
    {
        // In edit mode the path is recomputed on every draw so the arrow follows edits; in play
        // mode it stays fixed.
        if (!Application.isPlaying)
        {
			CalculateMovement();

		}
		
		if(space == UseSpace.World || transform.parent == null)
        {
			Draw.Arrow(startPos, endPos, transform.up, 0.5f, Color.green);
		}
        else
        {
			// Local start and end points are converted through the parent so the arrow is drawn in
			// world space.
			Draw.Arrow(transform.parent.TransformPoint(startPos), transform.parent.TransformPoint(endPos), transform.up, 0.5f, Color.green);
		}
    }
}
