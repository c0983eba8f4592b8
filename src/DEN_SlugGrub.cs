/*
 * Controls a grub, carried as an item, whose animator "awake" flag turns on after a random 0 to
 * 2.5 second delay once a fear-tagged collider comes within sightDistance. Each sighting keeps it
 * frightened for another second. While the item is in the bag it wakes after the delay whether or
 * not anything is near. On start it may mirror itself, and while its rigidbody is not kinematic it
 * keeps only its yaw so it stays upright.
 */
using UnityEngine;

[RequireComponent(typeof(UT_AudioClipHandler))]
public class DEN_SlugGrub : Denizen
{
    public string[] fearTags;
    public float sightDistance = 2;
    public float barkRate = 1;
    private float barkTime;
    private float fearTime;
    private float wakeTime;

    public Animator animator;

    Rigidbody rigid;
    Item_Object itemObject;

    public override void Start()
    {
        base.Start();

        itemObject = GetComponent<Item_Object>();

        // Flips the x scale half the time for visual variety.
        if (Random.value > 0.5f)
        {
            transform.localScale = Vector3.Scale(transform.localScale, new Vector3(-1, 1, 1));
        }

        // Starting bark delay between half and double barkRate; it only counts down while
        // frightened.
        barkTime = Random.Range(barkRate * 0.5f, barkRate * 2);

        clipHandler = GetComponent<UT_AudioClipHandler>();

        rigid = GetComponent<Rigidbody>();
    }

    private void OnEnable()
    {
        // OnEnable runs before Start on the first enable, so itemObject is still null then and
        // this reset is skipped.
        if (itemObject != null && itemObject.itemData.inBag)
        {
            wakeTime = Random.Range(0, 2.5f);
            animator.SetBool("awake", false);
        }
    }

    public override void Update()
    {
        base.Update();

        Collider[] sighted = Physics.OverlapSphere(transform.position, sightDistance, sight.sightMask);

        if (sighted.Length > 0)
        {
            for (int i = 0; i < sighted.Length; i++)
            {
                ObjectTagger target = sighted[i].GetComponent<ObjectTagger>();
                if (target != null && target.HasTagInList(fearTags))
                {
                    if (CL_UIManager.debug) { CL_DebugView.draw.SphereOutline(transform.position, 0.45f, Color.yellow); }

                    // The wake delay is only rerolled for a fresh fright; repeated sightings just
                    // refresh fearTime to 1 second.
                    if (fearTime <= 0)
                    {
                        wakeTime = Random.Range(0, 2.5f);
                    }

                    fearTime = 1;
                }
            }
        }

        if (fearTime > 0)
        {
            barkTime -= Time.deltaTime;

            fearTime -= Time.deltaTime;

            if (wakeTime <= 0)
            {
                animator.SetBool("awake", true);
            }
            else
            {
                wakeTime -= Time.deltaTime;
            }
        }
        else
        {
            // When calm it is forced asleep, but the in-bag block below can set it awake again in
            // the same frame; the last SetBool wins.
            animator.SetBool("awake", false);
        }

        // Expects an Item_Object on the same object, since itemObject is read here without a null
        // check.
        if (itemObject.itemData.inBag)
        {
            if (wakeTime <= 0)
            {
                animator.SetBool("awake", true);
            }
            else
            {
                wakeTime -= Time.deltaTime;
            }
        }

        if (!rigid.isKinematic)
        {
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
        }
    }
}
