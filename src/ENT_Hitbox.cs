/*
 * Forwards damage, kill and health-reset calls from a hitbox object to its GameEntity and reports
 * that entity's object as its own, so hits resolve to one entity.
 */
using UnityEngine;

public class ENT_Hitbox : MonoBehaviour, Damageable
{


    public GameEntity entity;

    public virtual bool Damage(float amount, string type)
    {

        Debug.Log("Damaging! " + entity);
        return entity.Damage(amount, type);
    }

    public GameObject GetGameObject()
    {
        return entity.gameObject;
    }

    public void Kill()
    {
        entity.Kill();
    }

    public void ResetHealth()
    {
        entity.ResetHealth();
    }

    public GameEntity GetEntity()
    {
        return entity;
    }
}
