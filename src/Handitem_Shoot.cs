/*
 * Runs a hand-held firing item. Use checks the ammo count, which is stored as an "ammo:N" string
 * in the owning Item's data list. When the count is empty, Use consumes a tagged ammo item from
 * the inventory and starts a reload; otherwise it fires the Use trigger, sound, camera shake and
 * useEvent. Shoot is a separate public entry point, also reached through PitonHit, that spawns the
 * projectile toward the camera's aim point and pushes the player back. The inherited used flag
 * blocks repeat use and dropping until ResetUsedState, FinishReload or OnEnable clears it.
 */
using UnityEngine;

public class HandItem_Shoot : HandItem
{
    public LayerMask aimMask;

    public float shootSpeed = 50;
    public GameObject projectile;
    public float recoil = 1;

    public float maxRecoilMagnitude = .5f;
    RaycastHit hit;
    public float screenShake = 0.015f;

    public bool canReload = true;
    public int maxAmmo = 5;
    /// <summary>
    /// Working copy only; when useAmmo is set it is overwritten from the item's data string before
    /// each use.
    /// </summary>
    int ammo = 5;
    public bool useAmmo;
    public string ammoTag;
    public bool loadedAnimationState;

    public UnityEngine.Events.UnityEvent useEvent;

    public UnityEngine.Events.UnityEvent reloadEvent;

    public UT_AudioClipHandler clipHandler;

    public string recoilJumpStat;

    public override void Initialize(Item i, ENT_Player.Hand h)
    {
        base.Initialize(i, h);
        if (useAmmo)
        {
            // GetFirstDataStringByType returns null when there is no "ammo:" entry, and
            // int.TryParse then yields 0, so an item with no entry starts empty.
            int.TryParse(item.GetFirstDataStringByType("ammo", false), out ammo);
            if(loadedAnimationState)
            {
                anim.SetBool("Loaded", ammo > 0);
            }
        }
    }

    private void OnEnable()
    {
        ResetUsedState();
    }

    public override void Use()
    {
        base.Use();
        // While used is set, repeat presses stop here, after base.Use has run.
        if (used)
            return;

        if (useAmmo)
        {
            // The count is re-read on every use because this method and FinishReload write it back
            // to the item's data, which is the stored value.
            int.TryParse(item.GetFirstDataStringByType("ammo", false), out ammo);
            if (loadedAnimationState)
            {
                anim.SetBool("Loaded", ammo > 0);
            }


            // On an empty count, exactly one matching ammo item is destroyed to start a reload,
            // and no shot is fired on this call. The count itself rises only in FinishReload, by
            // one per reload.
            if (ammo == 0)
            {
                Item ammoItem = Inventory.instance.GetItemByTag(ammoTag);
                if(ammoItem != null)
                {
                    ammoItem.DestroyItem();
                    StartReload();
                }
                else
                {
                    if(clipHandler != null)
                        clipHandler.PlaySound("item:noAmmo");
                }
                return;
            }

        }

        used = true;

        anim.SetTrigger("Use");

        if (useAmmo)
        {
            // Example: ammo 1 becomes 0 and is written back as "ammo:0", and Loaded goes false, so
            // the next Use takes the reload path.
            ammo--;
            item.SetFirstDataStringsofType("ammo", ammo.ToString());
            if (loadedAnimationState)
            {
                if (ammo == 0)
                {
                    anim.SetBool("Loaded", false);
                }
            }

        }

        if (clipHandler != null)
            clipHandler.PlaySound("item:use");

        CL_CameraControl.Shake.Invoke(screenShake);
        useEvent.Invoke();

    }

    public void Shoot()
    {
        RaycastHit chit;
        Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out chit, float.PositiveInfinity, aimMask);

        // Spawn point is halfway between the hand and the camera, then pulled back 0.25 units
        // against the hand's forward direction.
        Vector3 pos = Vector3.Lerp(transform.position, Camera.main.transform.position, 0.5f) + (-transform.forward * 0.25f);

        GameObject proj = Instantiate(projectile, pos, Quaternion.LookRotation(transform.forward));

        //if can find object instantiation
        if (Physics.Raycast(Camera.main.transform.position, Camera.main.transform.forward, out chit, float.PositiveInfinity, aimMask))
        {
            proj.GetComponent<Projectile>().Initialize((chit.point - proj.transform.position).normalized * shootSpeed);
        }
        else
        {
            proj.GetComponent<Projectile>().Initialize(Camera.main.transform.forward * shootSpeed);
        }
        UpdateStats();

        CL_CameraControl.Shake.Invoke(0.1f); 
        
        // Counts a shot toward recoilJumpStat only while the player's controller is moving upward
        // faster than 1 unit per second.
        if(recoilJumpStat != "" && hand.GetPlayer().cCon.velocity.y > 1)
        {
            StatManager.sessionStats.UpdateStatistic(recoilJumpStat, 1, StatManager.Statistic.DataType.Int, StatManager.Statistic.ModType.Add);
        }
        
        // Grounded recoil is 0.2 × recoil with no cap; airborne recoil is the full amount with
        // maxRecoilMagnitude passed as well. Example: recoil 1 pushes 0.2 on the ground and 1 in
        // the air.
        if (hand.GetPlayer().cCon.isGrounded)
        {
            hand.GetPlayer().AddForce(-Camera.main.transform.forward * recoil * .2f);
        }
        else
        {
            hand.GetPlayer().AddForce(-Camera.main.transform.forward * recoil * 1f, maxRecoilMagnitude);
            // Firing in the air with an item not usable while hanging releases the player's hang,
            // passing 0.3.
            if(!canUseWhileHanging)
            hand.GetPlayer().DropHang(.3f);
        }
    }

    public void ResetUsedState()
    {
        used = false;
    }

    public void PitonHit()
    {
        Shoot();
    }

    /// <summary>
    /// Sets used so Use and CanDrop stay blocked for the whole reload animation until FinishReload
    /// clears it.
    /// </summary>
    public virtual void StartReload()
    {
        used = true;
        anim.SetTrigger("Reload");

        if (clipHandler != null)
            clipHandler.PlaySound("item:reload");
    }

    /// <summary>
    /// Adds one round per completed reload and stores it back as "ammo:N" in the item's data.
    /// </summary>
    public virtual void FinishReload()
    {
        used = false;

        ammo++;
        item.SetFirstDataStringsofType("ammo", ammo.ToString());

        if (loadedAnimationState)
        {
            anim.SetBool("Loaded", true);
        }

        reloadEvent.Invoke();
    }

    /// <summary>
    /// An item mid-shot or mid-reload cannot be dropped.
    /// </summary>
    public override bool CanDrop()
    {
        return !used;
    }
}
