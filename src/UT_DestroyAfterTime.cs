using UnityEngine;

/// <summary>
/// Destroys the game object after a certain amount of time.
/// </summary>
public class UT_DestroyAfterTime : MonoBehaviour
{
	public float destroyTime = 10;
	public GameObject deathObject;
	public bool disableAfterTime;
	private float time;

	// Start is called before the first frame update
	void Start()
	{
		time = destroyTime;
	}

	// Update is called once per frame
	void Update()
	{
		// Time spent paused does not count toward destruction.
		if (CL_GameManager.gMan.isPaused) {  return; }

		time -= Time.deltaTime;
		if (time <= 0)
		{
			if (deathObject)
			{
				// The spawned object keeps this object's pose and parent.
				Instantiate(deathObject, transform.position, transform.rotation, transform.parent);
			}
			if (!disableAfterTime)
			{
				Destroy(gameObject);
			}
			else
            {
				// The timer stays at or below zero, so call ResetTimer before reactivating, or it
				// fires again on the next frame.
				gameObject.SetActive(false);
            }
		}
	}

	public void ResetTimer()
    {
		time = destroyTime;
    }
}
