using UnityEngine;
using UnityEngine.Events;

public class UT_SendPlayerTransform : MonoBehaviour
{
	public UnityEvent<Transform> output;

	public bool sendOnStart;

    // Start is called before the first frame update
    void Start()
    {
        if(sendOnStart){
			SendTransform();
		}
    }

	public void SendTransform(){
		// Sends the player's root transform. ENT_Player.playerObject must already exist, including
		// when this is called from Start.
		output.Invoke(ENT_Player.playerObject.transform);
	}
}
