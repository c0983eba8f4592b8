/*
 * Nudges and turns this object by random amounts at Start or on each Randomize call; each call
 * adds to the current position and rotation.
 */
using UnityEngine;

public class UT_RandomTransform : MonoBehaviour
{
	public bool randomizeAtStart = true;
	public float randomizeOffset = 1f;
	public float randomizeRotate = 360f;
    // Start is called before the first frame update
    void Start()
    {
		if(randomizeAtStart){
			Randomize();
		}
    }


	public void Randomize(){
		Vector3 offset = Random.insideUnitSphere * randomizeOffset;
		Quaternion rot = Quaternion.Euler(Random.insideUnitSphere * randomizeRotate);

		transform.position += offset;
		transform.rotation *= rot;
	}
}
