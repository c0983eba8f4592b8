/*
 * Fires onLookAt when the player's camera comes near and in view of this object, and onLookAway
 * when that ends. Update runs LookCheck at most about twenty times a second when checkOnUpdate is
 * set; other code can call it directly. Checks go in order facing angle, distance, camera view,
 * then an optional line of sight.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;

public class UT_LookTrigger : MonoBehaviour
{
    public bool runOnce;
    public UnityEvent onLookAt;
    public UnityEvent onLookAway;

    public float maxAngle = 90f;
    public float maxDistance = 10f;
    public bool checkOnUpdate = true;

    [Header("Facing Angle")]
    public bool useFacingAngle;
    public float facingAngle = 180f;

    [Header("Raycast")]
    public bool useRaycast;
    public LayerMask raycastMask;

    /// <summary>
    /// isLooking keeps the last result so events fire only on a change; hasLooked records that
    /// onLookAt has fired.
    /// </summary>
    bool isLooking;
    bool hasLooked;
    float checkTime;

    [Header("Debug")]
    public bool showDebug;

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.2f);
        Gizmos.DrawIcon(transform.position, "gizmo-eye");
        Gizmos.DrawWireSphere(transform.position, maxDistance);

        if(useFacingAngle){

            // The gizmo edges sit at half of facingAngle from forward: 180 gives cosine 0 and sine
            // 1, so the side rays point straight out.
            float range_x = Mathf.Cos(facingAngle * (Mathf.Deg2Rad / 2));
            float range_y = Mathf.Sin(facingAngle * (Mathf.Deg2Rad / 2));

            Gizmos.color = new Color(1, 0.5f, 0, 0.4f);
            Gizmos.DrawRay(transform.position, transform.forward * maxDistance);
            Gizmos.DrawRay(transform.position, (transform.right * range_y + transform.forward * range_x) * maxDistance);
            Gizmos.DrawRay(transform.position, (transform.right * -range_y + transform.forward * range_x) * maxDistance);
            Gizmos.DrawRay(transform.position, (transform.up * -range_y + transform.forward * range_x) * maxDistance);
            Gizmos.DrawRay(transform.position, (transform.up * range_y + transform.forward * range_x) * maxDistance);
        }
    }

    private void Update()
    {
        if (checkOnUpdate)
        {
            // checkTime starts at 0, so the first frame checks at once, then every 0.05 seconds.
            if (checkTime <= 0)
            {
                checkTime = 0.05f;
                LookCheck();
            }
            checkTime -= Time.deltaTime;
        }

        if (showDebug && CL_UIManager.debug)
        {
            CL_DebugView.draw.Label2D(transform.position, (isLooking ? "Can See" : "Cannot See") + " :: " + name, 14, Drawing.LabelAlignment.Center, (isLooking ? Color.green : Color.red));
        }
    }

    public void LookCheck()
    {
        // After the first look with runOnce set, checks stop, so onLookAway never fires again
        // until ResetState.
        if(runOnce && hasLooked){
            return;
        }
     

        CL_CameraControl camRoot = ENT_Player.playerObject.camRoot;

        float dist = Vector3.Distance(this.transform.position, ENT_Player.playerObject.camRoot.transform.position);

        // Vector3.Angle is 0 to 180 degrees, so a facingAngle of 180 or more never fails this
        // test.
        if (useFacingAngle){
            Vector3 loc_forward = (camRoot.transform.position - transform.position).normalized;
            float checkAngle = Vector3.Angle(transform.forward, loc_forward);
            if(checkAngle > facingAngle){
                if (isLooking){
                    isLooking = false;
                    onLookAway.Invoke();
                }
                return;
            }
        }

        // Being too far away also ends a look in progress.
        if(dist > maxDistance){
            if (isLooking){
                isLooking = false;
                onLookAway.Invoke();
            }
            return;
        }

        if (ENT_Player.playerObject.camRoot.CanSeeTarget(this.transform, maxAngle))
        {
            if (useRaycast){
                RaycastHit hit;
                // Blocked only if the line hits some other collider first; hitting nothing at all
                // still counts as seen.
                if(Physics.Linecast(camRoot.transform.position, this.transform.position, out hit, raycastMask)){
                    if(hit.collider.transform != transform){
                        if (isLooking){
                            isLooking = false;
                            onLookAway.Invoke();
                        }
                        return;
                    }
                }
            }

            if (!isLooking)
            {
                isLooking = true;
                onLookAt.Invoke();
                hasLooked = true;
            }
        }
        else {
            if (isLooking)
            {
                isLooking = false;
                onLookAway.Invoke();
            
            }
        }
    }

    /// <summary>
    /// Clears both flags without invoking onLookAway, which re-arms a runOnce trigger.
    /// </summary>
    public void ResetState(){
        hasLooked = false;
        isLooking = false;
    }

    

}
