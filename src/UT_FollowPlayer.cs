/*
 * Moves this object after the player each frame using its follow settings, in LateUpdate when
 * OnLateUpdate is set, otherwise in Update.
 */
using Unity.VisualScripting;
using UnityEngine;

[DefaultExecutionOrder(5)]
public class UT_FollowPlayer : MonoBehaviour
{
    public UT_FollowBase follow;

	public bool OnLateUpdate;

    private void Update() {
		if(!OnLateUpdate){
			follow.MoveToTarget(transform, ENT_Player.playerObject.transform);
		}
    }
    private void LateUpdate() {
		if(OnLateUpdate){
			follow.MoveToTarget(transform, ENT_Player.playerObject.transform);
		}
    }
    
}
