using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Swaps the main texture of this MeshRenderer's own material instance through the frames list,
/// looping.
/// </summary>
public class UT_AnimatedTexture : MonoBehaviour
{
    // The monitor material
    Material m;

    // Provide an array of textures in the inspector
    public List<Texture2D> frames = new List<Texture2D>();

    // Framerate of animation
    public float framerate = 30f;

    // Current frame for the video
    int currentFrame = 0;

    // Time offset (if you need to desync multiple monitors)
    public float offset;

    // Remaining time for the current frame
    float frameTime;

    void Start()
    {
	// Get the monitors texture
	m = GetComponent<MeshRenderer>().material;
	// The first swap waits offset seconds. It shows frames[1], because the index is incremented
	// before it is applied.
	frameTime = offset;
    }

    void Update()
    {
	// If its time to animate, cycle to the next frame
	if (frameTime <= 0)
	{
	    // Reset frametime
	    frameTime = (1f / framerate);

	    // Cycle to next frame
	    currentFrame++;

	    // If at the end of the frames, reset to 0
	    if (currentFrame >= frames.Count)
		currentFrame = 0;

	    // Apply new frame to material
	    m.mainTexture = frames[currentFrame];
	}

	// While a frame is showing, progress time.
	frameTime -= Time.deltaTime;
    }
}
