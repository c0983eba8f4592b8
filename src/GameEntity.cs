/**
  * Game Entity
  * this class serves as the base for anything part of a level. terrain is the only exception.
  * it mainly provides damaging and healing functionality but also connects into the game tracker.
  * also provides default entity loading and teleportation
**/

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Drawing;
using static CL_GameTracker.Session.Tick.Event;

/// <summary>
/// The RequireComponent attribute guarantees an ObjectTagger on this object, so the GetComponent
/// call in Start always has one to store for GetTagger.
/// </summary>
[RequireComponent(typeof(ObjectTagger))]
public class GameEntity : MonoBehaviourGizmos, Damageable
{
    /// <summary>
    /// A static registry of every enabled entity, filled in OnEnable and emptied in OnDisable;
    /// OffsetEntities walks it to shift the whole level at once.
    /// </summary>
    public static List<GameEntity> entities = new List<GameEntity>();

    public string objectType = "entity";
    public string entityPrefabID = "entity";
    public bool canSave = true;
    public float health = 10;
    public float maxHealth = 10;

    [HideInInspector]public bool dead = false;

    public bool spawnWithBounds = true;

    public GameObject destroyObject;

    ObjectTagger tagger;


    [Serializable]
    public class BaseEntitySaveData{
        public string entityID;
        public Vector3 position;
        public Quaternion rotation;
        public string entityData;
        public SaveableInfo saveInfo;
    }

    /// <summary>
    /// The distance in world units the entity must move before SessionUpdate records a move event,
    /// which keeps the session log from filling with tiny moves.
    /// </summary>
    public float movementRecordDelta = 0.5f;
    Vector3 lastPosition = Vector3.zero;

    private void OnEnable()
    {
        // controller link
        if(entities == null) entities = new List<GameEntity>();
        entities.Add(this);
    }

    private void OnDisable()
    {
        entities.Remove(this);
    }

    public virtual void Start()
    {
        tagger = GetComponent<ObjectTagger>();
        // The instance ID is passed as the identifier because several entities can share a
        // gameObject name; the SessionUpdate subscription below is what drives movement recording.
        CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(gameObject.name,
            gameObject.GetInstanceID().ToString(), // needed to get a proper name for entities
            objectType,
            CL_GameTracker.Session.Tick.Event.EventType.spawn,
        transform.position));

        CL_GameTracker.EventUpdate += SessionUpdate;

        lastPosition = transform.position;
    }

    private void OnDestroy()
    {
        // The destroy event is only logged while a session exists, but the unsubscribe below
        // always runs, so the tracker never calls back into a destroyed object.
        if (CL_GameTracker.session != null)
        {
            CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(gameObject.name,
            gameObject.GetInstanceID().ToString(), // needed to get a proper name for entities
            objectType,
            CL_GameTracker.Session.Tick.Event.EventType.destroy,
        transform.position));
        }

        CL_GameTracker.EventUpdate -= SessionUpdate;
    }

    /// <summary>
    /// Only the hit that takes health to zero or below returns true. For example, with health 10,
    /// Damage(4) leaves 6 and returns false; Damage(7) then leaves -1, calls Kill and returns true;
    /// any later hits return false because dead is set.
    /// </summary>
    public virtual bool Damage(float amount, string type)
    {
        if (dead) return false;

        health -= amount;
        if (health <= 0)
        {
            Kill(type);
            return true;
        }

        return false;
    }

    public virtual void Teleport(Vector3 pos)
    {
       
            transform.position = pos;
        
    }

    /// <summary>
    /// Position goes through the virtual single-argument Teleport, so a subclass override of it
    /// still runs before the rotation is applied.
    /// </summary>
    public virtual void Teleport(Vector3 pos, Quaternion rot, bool keepVelocity = false)
    {
        Teleport(pos);
        transform.rotation = rot;
    }

    /// <summary>
    /// This marks the entity dead, spawns destroyObject with the same pose and parent, and sets
    /// health to zero; it does not destroy this gameObject.
    /// </summary>
    public virtual void Kill(string type = "")
    {
        dead = true;
        if (destroyObject)
        {
            Instantiate(destroyObject, transform.position, transform.rotation, transform.parent);
        }
        health = 0;
    }

    /// <summary>
    /// The explicit interface method forwards to the virtual Kill with an empty type, so subclass
    /// overrides also run for callers that hold the Damageable interface.
    /// </summary>
    void Damageable.Kill()
    {
        Kill();
    }

    public void ResetHealth()
    {
        health = maxHealth;
        dead = false;
    }
    public virtual bool IsDead()
    {
        return dead;
    }

    public virtual void AddForce(Vector3 v) { }
    /// <summary>
    /// These overloads drop the position and maxVel arguments and fall back to AddForce(v), so a
    /// subclass that overrides only AddForce(v) handles all three.
    /// </summary>
    public virtual void AddForceAtPosition(Vector3 v, Vector3 p) { AddForce(v); }
    public virtual void AddForce(Vector3 v, float maxVel) { AddForce(v); }
    public virtual void TonguePull(Vector3 v) { }
    public virtual void AddAcceleration(Vector3 v) { }

    public virtual ObjectTagger GetTagger()
    {
        return tagger;
    }

    /// <summary>
    /// lastPosition is updated before the event is sent, so distance is measured from the last
    /// recorded point. For example, with a delta of 0.5, two moves of 0.3 record nothing after the
    /// first and one event after the second, at a distance of 0.6.
    /// </summary>
    public virtual void SessionUpdate()
    {
        // update position in session
        if (Vector3.Distance(transform.position, lastPosition) > movementRecordDelta)
        {

            lastPosition = transform.position;
            CL_GameTracker.AddEventToSession(CL_GameTracker.CreateEvent(gameObject.name,
            gameObject.GetInstanceID().ToString(), // needed to get a proper name for entities
            objectType,
            CL_GameTracker.Session.Tick.Event.EventType.move,
            transform.position));
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    internal virtual void ClampVelocityToAxis(Vector3 up)
    {
    }

    /// <summary>
    /// Only the SaveableObject state is restored here, from the JSON in entityData, and any
    /// UT_SpawnChance is disabled. Position and rotation are not applied.
    /// </summary>
    public void LoadEntitySaveData(BaseEntitySaveData entitySaveData)
    {
        SaveableObject saveableObject = GetComponent<SaveableObject>();
        if (saveableObject != null)
        {
            saveableObject.SetSaveInfo(JsonUtility.FromJson<SaveableInfo>(entitySaveData.entityData));
        }

        UT_SpawnChance spawner = GetComponent<UT_SpawnChance>();
        if (spawner != null)
        {
            spawner.enabled = false;
        }
    }

    public virtual BaseEntitySaveData GetEntitySaveData()
    {
        BaseEntitySaveData entitySaveData = new BaseEntitySaveData();
        entitySaveData.entityID = entityPrefabID;
        // These values are local, so they are relative to the parent when the entity is loaded
        // again.
        entitySaveData.position = transform.localPosition;
        entitySaveData.rotation = transform.localRotation;

        SaveableObject saveableObject = GetComponent<SaveableObject>();
        if (saveableObject != null)
        {
            entitySaveData.entityData = JsonUtility.ToJson(saveableObject.GetSaveInfo());
        }

        return entitySaveData;
    }

    public static void OffsetEntities(float amount)
    {
        // The loop runs backwards so that RemoveAt does not skip entries, and it removes destroyed
        // entities before OffsetEntity is called on them.
        for(int i = entities.Count - 1; i >= 0; i --){
            if(entities[i] == null){
                entities.RemoveAt(i);
            }
        }

        if(entities != null){
            foreach(GameEntity e in entities){
                e.OffsetEntity(amount);
            }
        }
    }

    /// <summary>
    /// Only root objects are moved, because children follow their parent and moving them as well
    /// would shift them twice.
    /// </summary>
    public virtual void OffsetEntity(float amount)
    {
        // if top object
        if(transform != null && transform.parent == null){
            transform.position += Vector3.up * amount;
        }

    }
}
