/*
 * In Start, applies explosion damage and a push to tagged entities on hitMask within maxDistance.
 * For each collider with an ObjectTagger, effects are tried in list order. A tag-matching effect
 * that is out of range ends the search. One that is in range damages and pushes the collider's
 * GameEntity, then ends the search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UT_Explosion : MonoBehaviour
{
    [Serializable]
    public class ExplosionEffect
    {
        public List<String> hitTags;

        public float distance;
        public float damage;
        public AnimationCurve forceCurve;
        public float force = 1;
    }
    
    public LayerMask hitMask;
    public List<ExplosionEffect> effects;
    public float damageMult = 1;
    public float maxDistance = 5;
    public string damageType = "explosion";

    void Start()
    {
        Collider[] cols = Physics.OverlapSphere(transform.position, maxDistance, hitMask);

        if (cols.Length > 0)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                ObjectTagger o = cols[i].GetComponent<ObjectTagger>();
                GameEntity entity = cols[i].GetComponent<GameEntity>();
                if (o != null)
                {
                    // Distance is measured to the collider's transform position, not to its
                    // surface.
                    float dist = Vector3.Distance(transform.position, cols[i].transform.position);
                    foreach (ExplosionEffect e in effects)
                    {
                        if (o.HasTagInList(e.hitTags.ToArray()))
                        {
                            if(dist > e.distance)
                                break;

                            if (entity != null)
                            {
                                entity.Damage(e.damage * damageMult, damageType);
                                // The curve is sampled at distance over the effect's range, from 0
                                // at the center to 1 at the edge: at 2 units with a range of 4,
                                // force is scaled by forceCurve(0.5). Damage itself is not scaled.
                                float mult = e.forceCurve.Evaluate(dist / e.distance);
                                entity.AddForce((entity.transform.position - transform.position).normalized * (e.force * mult));
                                break;
                            }

                        }
                    }
                }

            }
        }
    }
}
