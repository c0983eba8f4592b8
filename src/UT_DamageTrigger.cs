/*
 * Damages objects with a Damageable component whose tags match triggerTags, either once when they
 * enter this trigger or repeatedly while they stay inside. In damage-over-time mode, each entering
 * object is added to both damageTargets and the base triggerObjects. FixedUpdate damages every
 * target each damageRate seconds, and exits remove an entry by index through
 * RemoveIndexFromTrigger. LateUpdate measures this object's speed, which scales damage when
 * damageWhenMoving is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

/// <summary>
/// For objects that would like damage other objects when something collides with it.
/// It also has built in support for colliders that update over time, including if what its supposed to damage is moving too.
/// </summary>
public class UT_DamageTrigger : UT_TriggerBase
{
	public float damage = 1;
	public string damageType = "trigger";
	public float damageRate = 0.5f;

	public bool damageOverTime;
	float damageTime = 0;

	public bool damageWhenMoving;
	public float minimumSpeed;
	public float speedMultiplier = 1;
	Vector3 lastPosition;
	float currentSpeed;
	float curDamage;
	List<Damageable> damageTargets = new List<Damageable>();

	public List<AudioClip> damageAudio;
	public float damageAudioVolume = 1;
	public float damageAudioPitch = 1;

	internal override void FixedUpdate()
	{
		base.FixedUpdate();
		if (damageOverTime)
		{
			// OnTriggerEnter zeroes this timer, so a new target is hit on the next fixed step and
			// then every damageRate seconds, e.g. 0.5 s is 25 steps of 0.02 s.
			damageTime -= Time.fixedDeltaTime;
			if (damageTime < 0)
			{
				damageTime = damageRate;
				foreach(Damageable obj in damageTargets)
				{
					if (obj ==  null) { damageTargets.Remove(obj); return; }
					Damage(obj);
				}
			}
		}
	}


	private void LateUpdate()
	{
		// Speed is distance per second divided by 50, e.g. 0.2 units moved in a 1/60 s frame gives
		// 12 / 50 = 0.24.
		currentSpeed = (transform.position - lastPosition).magnitude / Time.deltaTime / 50;
		lastPosition = transform.position;

		if (damageWhenMoving)
		{
			// Only the debug labels in Update read curDamage; Damage works out the same scaled
			// amount on its own.
			curDamage = currentSpeed * speedMultiplier * damage;

		}
    }

	private void Update()
	{
		if (CL_UIManager.debug && damageWhenMoving)
        {
			if (currentSpeed > minimumSpeed)
			{
				// Above minimumSpeed, red marks a hit of 5 or more and yellow a smaller hit; green
				// means hits at this speed deal no damage.
				if (curDamage >= 5)
                {
					CL_DebugView.draw.Label2D(transform.position, "VDMG: " + curDamage.ToString(), Color.red);
                }
                else
                {
					CL_DebugView.draw.Label2D(transform.position, "VDMG: " + curDamage.ToString(), Color.yellow);
				}
			}
            else
            {
				CL_DebugView.draw.Label2D(transform.position, "VDMG: " + curDamage.ToString(), Color.green);
			}
        }
	}

	internal override void RemoveIndexFromTrigger(int i)
	{
		base.RemoveIndexFromTrigger(i);
		// Drops the damageTargets entry at the same index the base call receives.
		damageTargets.RemoveAt(i);
	}

	void Damage(Damageable damageable)
	{
		if (damageable == null) { return; }
		//Dont damage if the object is inactive.
		if (!damageable.GetGameObject().activeInHierarchy) { return; }

		// Play damage sound if avail.
		if (damageAudio != null && damageAudio.Count > 0)
        {
			AudioManager.PlaySound(damageAudio[UnityEngine.Random.Range(0, damageAudio.Count)], damageable.GetGameObject().transform.position, damageAudioVolume, damageAudioPitch);
		}

		//Damage scaling with speed.
		if (damageWhenMoving)
		{
			float speedMult = currentSpeed * speedMultiplier;

			// At or below minimumSpeed nothing is dealt; above it, e.g. speed 0.24,
			// speedMultiplier 1 and damage 10 deal 2.4.
			if (currentSpeed > minimumSpeed)
			{
				damageable.Damage(damage * speedMult, damageType);
			}
		}
		//Normal Damage. Regardless of speed.
		else
		{
			damageable.Damage(damage, damageType);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (ObjectTagger.TagCheck(other.gameObject, triggerTags))
		{
			Damageable dable = other.GetComponent<Damageable>();

			if(dable != null)
            {
				if (damageOverTime)
				{
					damageTime = 0;
					damageTargets.Add(dable);
					triggerObjects.Add(other.gameObject);
				}
				else
				{
					Damage(dable);
				}
			}	
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (ObjectTagger.TagCheck(other.gameObject, triggerTags))
		{
			Damageable dable = other.GetComponent<Damageable>();
			// Only damage-over-time entries are in damageTargets, so in single-hit mode an exit
			// changes nothing here.
			if (damageTargets.Contains(dable)){ RemoveIndexFromTrigger(damageTargets.IndexOf(dable)); }
		}
	}
}
