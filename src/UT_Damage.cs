/*
 * Defines a Damageable interface and a health component that implements it. Damage notifies
 * DamageAction and DamageEvent, then subtracts health. The first time health falls to zero or
 * below, it calls Kill, which raises KillEvent and KillAction and then hides the object, destroys
 * it, or leaves it according to killType. ResetHealth restores maxHealth and re-arms the death
 * check.
 */
using UnityEngine;
using System;
using UnityEngine.Events;

public interface Damageable
{
    public bool Damage(float damage, String type);
    public void Kill();
    public void ResetHealth();
    public GameObject GetGameObject();

}

public class UT_Damage : MonoBehaviour, Damageable
{

    public enum KillType
    {
        hide,
        destroy,
        nothing
    }
    public float health = 1;
    public float maxHealth = 1;

    public Action<float> DamageAction;
    public Action KillAction;
    public UnityEvent DamageEvent;
    public UnityEvent KillEvent;
    bool dead;

    public KillType killType;

    public bool Damage(float damage, String type)
    {
        if (DamageAction != null)
            DamageAction(damage);

        DamageEvent.Invoke();
        
        health -= damage;
        // Only the lethal hit returns true. Later hits keep lowering health and notifying
        // listeners but return false until ResetHealth clears dead.
        if (health <= 0 && !dead)
        {
            dead = true;
            Kill();
            return true;
        }

        return false;
    }

    public void Kill()
    {
        KillEvent.Invoke();

        if (KillAction != null)
            KillAction();

        switch (killType)
        {
            case KillType.hide:
                gameObject.SetActive(false);
                break;
            case KillType.destroy:
                Destroy(gameObject);
                break;
            case KillType.nothing:
                break;

        }
    }

    public void ResetHealth()
    {
        health = maxHealth;

        dead = false;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
