/*
 * A pump-charged light whose charge is kept as text in the item's data. Use starts the pump
 * animation, Finish adds chargeRate to the stored charge, and Update reads the charge back every
 * frame to set flare opacity.
 */
using System;
using System.Globalization;
using UnityEngine;

public class HandItem_Flashlight : HandItem
{
    float maxCharge = 20;
    float charge = 1, chargeRate = 5;

    public CL_Lamp lamp;
    public SpriteRenderer[] flareSprites;
    public Transform lightPosition;
    bool inUse;

    public override void Initialize(Item i, ENT_Player.Hand h)
    {
        base.Initialize(i, h);

        // Data slot 0 holds "charge:<value>" and slot 1 the maximum in the same form; both are
        // parsed with the invariant culture.
        if (item.data[0].Contains("charge:"))
        {
            charge = float.Parse(item.data[0].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            maxCharge = float.Parse(item.data[1].Split(':')[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            chargeRate = float.Parse(item.GetFirstDataStringByType("chargerate"), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }

    public override void Use()
    {
        base.Use();

        if (inUse)
            return;

        anim.SetTrigger("pump");
        inUse = true;
    }

    public void Finish()
    {
        // Clamped to at least half of maxCharge: charge 2, rate 5 and max 20 give 10, not 7.
        charge = Mathf.Clamp(chargeRate + charge, maxCharge / 2, maxCharge);
        item.data[0] = "charge:" + string.Format(CultureInfo.InvariantCulture, "{0}", charge);
        CL_CameraControl.Shake.Invoke(0.02f);

        inUse = false;
    }

    private void Update()
    {
        charge = float.Parse(item.data[0].Split(':')[1], CultureInfo.InvariantCulture);

        foreach (SpriteRenderer r in flareSprites)
        {
            // Alpha is charge over max, so a charge of 10 out of 20 shows the flares at half
            // opacity.
            r.color = new Color(1, 1, 1, charge / maxCharge);
        }
    }

    public override bool CanDrop()
    {
        return true;
    }
}
