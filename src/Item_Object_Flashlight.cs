/*
 * Drives a held or dropped flashlight item: each Execute places its lamp (at the hand's light
 * point, at the camera, or on the world model), drains the charge stored in the item's data
 * strings, and sets the brightness and flicker from the remaining charge. The lamp can be
 * unparented from the item, so the item destroys it explicitly when the item itself is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;

public class Item_Object_Flashlight : Item_Object
{
    [SerializeField] public CL_Lamp lamp;
    float charge;
    float maxCharge;

    HandItem_Flashlight flashlightHand;

    public AnimationCurve flashlightBrightnessCurve;

	// Start is called before the first frame update
	protected override void Start()
    {
        base.Start();
        maxCharge = 30f;
        // TryParse assigns maxCharge whether or not parsing succeeds; Execute parses again while
        // maxCharge is 0.
        float.TryParse(itemData.GetFirstDataStringByType("maxcharge"), NumberStyles.Float, CultureInfo.InvariantCulture, out maxCharge);
    }

    public override void Execute(Inventory inv)
    {
        base.Execute(inv);

        if (maxCharge == 0)
        {
            float.TryParse(itemData.GetFirstDataStringByType("maxcharge"), NumberStyles.Float, CultureInfo.InvariantCulture, out maxCharge);
        }

        float damp = 1f;

        if (itemData.InInventory())
        {
            if (itemData.GetHandItem() != null)
            {
                bool saveState = lamp.gameObject.activeSelf;

                // On the first call with a hand item, the hand is only cached; the lamp starts
                // following it on the next call.
                if (flashlightHand == null)
                {
                    flashlightHand = (HandItem_Flashlight)itemData.GetHandItem();
                }
                else
                {
                    // The lamp is detached so that it tracks the hand's light point in world
                    // space. The rotation is eased toward that point at a rate of 25 so that
                    // turning looks smooth.
                    lamp.transform.parent = null;
                    lamp.transform.position = flashlightHand.lightPosition.position;
                    lamp.transform.rotation = Quaternion.Lerp(lamp.transform.rotation, flashlightHand.lightPosition.rotation, Time.deltaTime * 25f);
                    lamp.MoveToFrontOfQueue();
                }
            }
            else
            {
                if (!lamp.gameObject.activeSelf)
                {
                    lamp.gameObject.SetActive(true);
                }
                lamp.transform.parent = null;
                lamp.transform.position = Camera.main.transform.position;
                lamp.transform.rotation = Quaternion.Lerp(lamp.transform.rotation, Camera.main.transform.rotation, Time.deltaTime * 8f);

                // With no hand model, the light comes from the camera and is dimmed slightly to
                // 96%.
                damp = 0.96f;
            }
        }
        else
        {
            if (!lamp.gameObject.activeSelf)
            {
                lamp.gameObject.SetActive(true);
            }
            // On the ground, the lamp goes back under the item's first child with a zero local
            // offset.
            lamp.transform.parent = transform.GetChild(0);
            lamp.transform.localPosition = Vector3.zero;
            lamp.transform.localRotation = Quaternion.identity;
        }

        // Charge is read from the item's data strings on each call and written back below, so the
        // data list, not the field, holds the charge between calls.
        float.TryParse(itemData.GetFirstDataStringByType("charge"), NumberStyles.Float, CultureInfo.InvariantCulture, out charge);

        if (charge > 0f)
        {
            // A single step can take the charge just below zero; for example, 0.01 minus a 0.02
            // delta gives -0.01.
            charge -= Time.deltaTime;
        }

        if (itemData.data == null || itemData.data.Count == 0)
        {
            // Makes sure slot 0 exists before the charge entry overwrites it.
            itemData.data = new List<string> { "" };
        }
        itemData.data[0] = "charge:" + charge.ToString(CultureInfo.InvariantCulture);

        if (maxCharge > 0)
        {
            // For example, with a charge of 15 out of 30, the curve is sampled at 0.5, scaled by
            // 1.22 and by the camera dimming.
            lamp.intensity = flashlightBrightnessCurve.Evaluate(charge / maxCharge) * 1.22f * damp;

            if (charge < maxCharge / 2f)
            {
                // Flicker grows as charge falls below half; with a max of 30 and a charge of 7.5
                // the ratio is 0.5, which gives amplitude 1 and speed 3.
                lamp.animAmplitude = Mathf.Lerp(2f, 0f, charge / (maxCharge / 2f));
                lamp.animSpeed = Mathf.Lerp(5f, 1f, charge / (maxCharge / 2f));
            }
            else
            {
                lamp.animAmplitude = 0f;
                lamp.animSpeed = 0f;
            }
        }
        else
        {
            lamp.animAmplitude = 0f;
            lamp.animSpeed = 0f;
        }
    }

    private void OnDestroy()
    {
        if(lamp != null)
        {
            // The lamp may be unparented, in which case it would survive the item's destruction;
            // destroying it here removes it either way.
            Destroy(lamp.gameObject);
        }
    }
}
