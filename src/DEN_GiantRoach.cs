/*
 * Holds the Inspector settings and private state for a crawling roach enemy. These cover crawl
 * speed, a stick force with a world mask, AI states with sight, lose-target and charge timings,
 * PID gains with noise, a rest time range and charge knockback. Separate enums track what the AI
 * is doing and how the body is moving.
 */
using UnityEngine;

public class DEN_GiantRoach : Denizen {
    public float crawlSpeed = 1f;
    [Header("Roach")]
    public Transform roachMesh;
    public LayerMask worldMask;
    public float stickForce = 1f;

    private float restTime = 0f;
    private Collision collision;
    public MovementState moveState;
    
    /// <summary>
    /// The AI goal state, kept separate from MovementState, which lists walking, running, resting,
    /// charging and leaping.
    /// </summary>
    public enum AIStates {
        searching,
        wandering,
        resting,
        hunting,
        charging
    }
    
    [Header("AI")]
    public AIStates aiState = AIStates.wandering;
    public float sightDistance;
    public float loseTargetTimer = 5f;
    public float chargeDistance;
    public float chargeWindup = 3f;
    public float chargeCooldown = 10f;
    private float chargeTime;
    private float chargeCooldownTime;

    [Header("Visuals")]
    public Animator animator;
    
    [Header("Physics")]
    public float pGain = 1f;
    public float iGain = 0.1f;
    public float dGain = 0.5f;

    private Vector3 positionErrorSum = Vector3.zero;
    private Vector3 lastPositionError = Vector3.zero;
    
    public float noiseIntensity = 0.5f;
    public float noiseFrequency = 1f;

    public float rotationSpeed = 2f;
    
    public float restTimeMin = 1f;
    public float restTimeMax = 2f;

    public float chargeHitForce = 2f;
    
    private bool foundRestSpot;
    private bool hasCharged;

    public bool alwaysTargetPlayer;
    
    private Vector3 targetMoveVector;

    public string[] targetTags;
    
    public enum MovementState {
        walking,
        running,
        resting,
        charging,
        leaping
    }

    private Vector3 lookVector;
    
    //Raycast
    private RaycastHit searchRaycast;
    private bool grounded;
    private Vector3 wallNormal;

    private Vector3 facingDir;

    private Rigidbody rigid;
    private float noiseOffsetX;
    private float noiseOffsetY;
    private float noiseOffsetZ;
    private Vector3 landDir;
}
