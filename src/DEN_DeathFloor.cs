/*
 * A rising floor that tracks the player horizontally, climbs upward and kills the player once they
 * fall more than one unit below it. Start keeps a single instance, gives each audio set its own
 * looping AudioSource and registers console commands. Each Update fades the distance sounds,
 * measures the vertical gap to the player and moves the floor by a base speed scaled by
 * rubberbanding and game, level and per-frame multipliers. Base speed grows once the player climbs
 * past playerEaseHeight. Other code may scale speedMultFrame during a frame, and LateUpdate resets
 * it to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
public class DEN_DeathFloor : GameEntity
{
    /// <summary>
    /// Cached from ENT_Player.playerObject; Update retries the lookup each frame until it is
    /// non-null.
    /// </summary>
    ENT_Player player;
    /// <summary>
    /// When true, the floor holds still until the player's corrected height exceeds
    /// playerStartHeight; when false, Start marks it started at once.
    /// </summary>
    public bool usePlayerStartHeight = true;
    public float playerStartHeight = 16;
    public float speed = 1;
    public float maxSpeed = 2f;
    /// <summary>
    /// Per-second growth of speed, scaled by speedIncreaseRateMultiplier, which
    /// SetSpeedIncreaseMultiplier sets.
    /// </summary>
    public float speedIncreaseRate = 0.001f;
    private float speedIncreaseRateMultiplier = 1f;
    /// <summary>
    /// Scales the distance-based speed boost in Update.
    /// </summary>
    public float rubberbandMult = 1f;
    public AnimationCurve playerEaseCurve;
    /// <summary>
    /// Speed only grows while the player's corrected height is above this value.
    /// </summary>
    public float playerEaseHeight = 150;
    /// <summary>
    /// Absolute vertical gap only; starting at Infinity makes DistanceSounds silence every set
    /// until the first real measurement.
    /// </summary>
    private float playerDistance;
    public float offsetScale = 10;
    /// <summary>
    /// speedMult persists and is saved, while speedMultFrame lasts one frame and is reset in
    /// LateUpdate.
    /// </summary>
    private float speedMult = 1f;
    private float speedMultFrame = 1f;
    public float roarShake = 0.06f;
    public MeshRenderer deathFloorRenderer;
    public float globalVolume = 1f;
    private float volumeTarget = 1f;
    public float maxDistanceMultiplier = 1f;
    public List<DistanceAudio> audiosets;
    public UT_AudioClipHandler clipHandler;
    /// <summary>
    /// Starts at 0 and eases toward volumeTarget, so distance sounds fade in rather than starting
    /// at full volume.
    /// </summary>
    private float currentVolume;
    private AudioSource[] localAuds;
    bool killedPlayer;
    /// <summary>
    /// Settings for one looping sound whose volume follows volumeCurve, evaluated at the player's
    /// distance as a fraction of maxDistance.
    /// </summary>
    [System.Serializable]
    public class DistanceAudio
    {
        public string name = "spooky sound";
        public float maxDistance = 10f;
        public AudioClip clip;
        public AnimationCurve volumeCurve;
        public float volume = 1f;
        public float spatialBlend = 1f;
        public bool lerpVolume = false;
        public float lerpRate = 1f;
        [HideInInspector]
        public AudioSource audioSource;
    }

    bool active = true;
    bool canKill = true;
    bool hasStarted;
    /// <summary>
    /// While positive, Update counts it down and skips everything after the distance check.
    /// </summary>
    private float resetTime;

    public bool setCorruptionHeight = true;
    public static DEN_DeathFloor instance;
    public Texture2D corruptionTexture;
    public float closeShakeDistance = 10;
    public float closeScreenShake;
    public AnimationCurve closeShakeCurve;
    public override void Start()
    {
        // Unparenting keeps the floor's world position independent of whatever it was placed
        // under.
        base.transform.parent = null;

        if (!usePlayerStartHeight) hasStarted = true;

        // A second instance destroys itself before creating sources or registering console
        // commands.
        if (DEN_DeathFloor.instance != null)
        {
            Object.Destroy(base.gameObject);
            return;
        }
        volumeTarget = 1;
        instance = this;
        clipHandler = GetComponent<UT_AudioClipHandler>();
        localAuds = GetComponentsInChildren<AudioSource>();
        player = ENT_Player.playerObject; 

        for (int i = 0; i < audiosets.Count; i++)
        {
            var set = audiosets[i];
            // Each set gets its own silent, stopped source on this object; DistanceSounds starts
            // and levels it.
            set.audioSource = gameObject.AddComponent<AudioSource>();
            set.audioSource.volume = 0;
            set.audioSource.Stop();
            set.audioSource.clip = audiosets[i].clip;
            set.audioSource.loop = true;
            set.audioSource.outputAudioMixerGroup = SettingsManager.instance.effectMixer.outputAudioMixerGroup;
        }
        playerDistance = Mathf.Infinity;
        CommandConsole.AddCommand("deathgoo-stop", DeathGooToggle, true);
        CommandConsole.AddCommand("deathgoo-cankill", SetCanKill, true);
        CommandConsole.AddCommand("deathgoo-speed", SetSpeed, true);
        CommandConsole.AddCommand("deathgoo-height", SetHeight, true);
        Shader.SetGlobalTexture("_CORRUPTTEXTURE", corruptionTexture);

        // Hard mode doubles the stored base speed here, and Update doubles gooSpeedMult again, so
        // movement starts at four times the normal rate before other multipliers.
        if(CL_GameManager.IsHardmode())
        {
            speed *= 2f;
        }
        base.Start();
    }

    void Update()
    {
        // Runs before every early return, so sounds keep updating while paused, inactive or
        // resetting.
        DistanceSounds();

        if (player == null)
        {
            player = ENT_Player.playerObject; ;
            return;
        }

        playerDistance = Mathf.Abs(transform.position.y - player.transform.position.y);

        if (resetTime > 0)
        {
            resetTime -= Time.deltaTime;
            return;
        }

        currentVolume = Mathf.Lerp(currentVolume, volumeTarget, Time.deltaTime);

        if (setCorruptionHeight)
            FXManager.fxMan.corruptionHeight = transform.position.y;

        if (!active)
        {
            return;
        }

        if (CL_GameManager.gMan.isPaused)
        {
            return;
        }

        // Kills once the player is more than one unit below the floor; the rest of the update
        // still runs afterwards.
        if (canKill && player.transform.position.y < transform.position.y - 1)
        {
            CL_GameManager.gMan.localPlayer.Kill(objectType);
            killedPlayer = true;
        }

        // A near-zero speedMult freezes both movement and speed growth, but the kill check above
        // has already run.
        if (speedMult <= 0.01f) return;

        Vector3 position = transform.position;

        if (!hasStarted && CL_GameManager.gMan.GetPlayerCorrectedHeight() > playerStartHeight)
        {
            hasStarted = true;
            clipHandler.PlaySound("goo:roar");
            CL_CameraControl.Shake(roarShake);
        }

        if (playerDistance < closeShakeDistance)
        {
            // Shake fades linearly with distance: closeShakeDistance 10 and distance 5 give
            // closeScreenShake × 0.5 × deltaTime.
            CL_CameraControl.Shake(closeScreenShake * (1 - (playerDistance / closeShakeDistance)) * Time.deltaTime);
        }

        float gooSpeedMult = 1;
        float gooIncreaseSpeedMult = 1;
        if(CL_GameManager.gamemode != null)
        {
            gooIncreaseSpeedMult = CL_GameManager.gamemode.gooSpeedIncreaseMult;
            gooSpeedMult = CL_GameManager.gamemode.gooSpeedMult;
        }

        if (CL_GameManager.IsHardmode())
            gooSpeedMult *= 2f;

        // Game mode, hard mode and level or sub-region multipliers all fold into one factor.
        float speedMultFull = speedMult * gooSpeedMult* speedMultFrame;

        if(WorldLoader.initialized && WorldLoader.isLoaded && WorldLoader.instance.GetCurrentLevel() != null)
        {
            speedMultFull *= WorldLoader.instance.GetCurrentLevel().level.massSpeedMult;

            if(WorldLoader.instance.GetCurrentLevel().level.subRegion != null)
            {
                speedMultFull *= WorldLoader.instance.GetCurrentLevel().level.subRegion.massSpeedMult;
            }
        }

        // Rubberbanding: speed 1, rubberbandMult 1 and distance 50 give max(3.5, 1) = 3.5 units
        // per second before speedMultFull; under about 14.3 units the base speed wins.
        float realSpeed = Mathf.Max(speed * (playerDistance * 0.07f * rubberbandMult), speed) * speedMultFull;

        if (playerDistance > 300)
        {
            realSpeed *= 4;
        }

        if (hasStarted)
        {
            // The floor keeps the player's x and z so it stays beneath them, but only rises after
            // it has started.
            position.x = player.transform.position.x;
            position.z = player.transform.position.z;
            position.y += Time.deltaTime * realSpeed;
        }

        transform.position = position;

        float speedAdjust = 1;

        if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > playerEaseHeight)
        {
            // The cap rises to 1.5 × maxSpeed above 5000 height and to 8 × maxSpeed above 10000.
            // Growth stops once speed reaches the cap, though the last step can pass it slightly.
            float speedCap = maxSpeed;
            float h = 1;
            if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 10000)
                speedCap = maxSpeed * 8f;
            else if (CL_GameManager.gMan.GetPlayerCorrectedHeight() > 5000)
                speedCap = maxSpeed * 1.5f;

            if (speed < speedCap)
            {
                // Strong slowdowns also slow growth proportionally, so speedMultFull 0.2 gives one
                // fifth of the normal increase.
                if (speedMultFull < 0.5f)
                    speedAdjust *= speedMultFull;

                speed += Time.deltaTime * speedIncreaseRate * speedIncreaseRateMultiplier * gooIncreaseSpeedMult * speedAdjust * h;
            }
        }

        if (CL_UIManager.debug)
        {
            CL_DebugView.draw.Label2D(transform.position, string.Format("Speed Mult: {0} - {1} {2} {3} || Adjust: {4} " +
                "\n Natural Speed: {5}\nCurrent Speed: {6}\nDistance: {7}", speedMultFull, speedMult, gooSpeedMult, speedMultFrame, speedAdjust, speed, realSpeed, playerDistance), 8f, Drawing.LabelAlignment.Center, Color.red);
        }

        // Offsetting by x and z keeps the surface texture looking fixed in the world while the
        // floor follows the player.
        deathFloorRenderer.material.SetTextureOffset("_MainTex", new Vector2(position.z, position.x) / offsetScale);

    }

    private void LateUpdate()
    {
        speedMultFrame = 1;
    }

    void DistanceSounds()
    {
        for (int i = 0; i < audiosets.Count; i++)
        {
            DistanceAudio audioSet = audiosets[i];

            float adjustedDistance = audioSet.maxDistance * maxDistanceMultiplier;

            // Beyond twice the scaled range the source is stopped. Between one and two times the
            // range, volumeCurve is evaluated past 1.
            if (playerDistance > adjustedDistance * 2)
            {
                audioSet.audioSource.volume = 0;
                audioSet.audioSource.Stop();
            }
            else
            {
                // After the player dies, audible sets fade toward silence quickly instead of
                // following the curve.
                if (ENT_Player.playerObject.IsDead())
                {
                    audioSet.audioSource.volume = Mathf.Lerp(audioSet.audioSource.volume, 0, Time.deltaTime * 8);
                    continue;
                }

                audioSet.audioSource.spatialBlend = audioSet.spatialBlend;

                if (!audioSet.audioSource.isPlaying)
                {
                    audioSet.audioSource.Play();
                }

                // maxDistance 10, multiplier 1 and distance 5 give 0.5.
                float percentDist = playerDistance / adjustedDistance;

                float addingInAudiosetAdjust = audioSet.volumeCurve.Evaluate(percentDist) * audioSet.volume;

                if (audioSet.lerpVolume)
                {
                    audioSet.audioSource.volume = Mathf.Lerp(audioSet.audioSource.volume, addingInAudiosetAdjust * currentVolume * globalVolume, Time.deltaTime * audioSet.lerpRate);
                }
                else
                {
                    audioSet.audioSource.volume = addingInAudiosetAdjust * currentVolume * globalVolume;
                }
            }
        }
    }

    /// <summary>
    /// No argument toggles activity. A non-boolean argument logs an error and leaves the state
    /// unchanged.
    /// </summary>
    public void DeathGooToggle(string[] args)
    {
        if (args.Length == 0)
        {
            active = !active;
        }
        else
        {
            bool asBool;

            if (bool.TryParse(args[0], out asBool))
            {
                active = System.Convert.ToBoolean(args[0]);
            }
            else
            {
                CommandConsole.Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false).", false);
                return;
            }
        }

        CommandConsole.Log("Death Goo Activity set to " + active, false);
    }

    /// <summary>
    /// Places the floor at an offset above or below the player, −10 by default, taking x and z from
    /// the player.
    /// </summary>
    public void SetHeight(string[] args)
    {
        if (args.Length == 0)
        {
            transform.position = player.transform.position + (Vector3.up * -10);
            CommandConsole.Log("Relative Goo Height set to -10", false);
        }
        else
        {
            transform.position = player.transform.position + (Vector3.up * float.Parse(args[0]));
            CommandConsole.Log("Relative Goo Height set to " + args[0], false);
        }
    }

    /// <summary>
    /// Sets an absolute y at the player's x and z and pushes the corruption height immediately
    /// instead of waiting for Update.
    /// </summary>
    public void SetHeight(float h)
    {
        var pos = player.transform.position;
        pos.y = h;
        transform.position = pos;
        FXManager.fxMan.corruptionHeight = transform.position.y;
    }

    public void MoveToHeightOfTransform(Transform t)
    {
        // Update keeps adding its own rise each frame while this easing runs.
        StartCoroutine(MoveToHeightSequence(t.position.y));
    }

    public void RaiseOverTime(float amount)
    {
        StartCoroutine(RaiseOverTimeRoutine(amount));
    }

    /// <summary>
    /// Spreads the amount over about one second of frames, so the total rise is close to the
    /// amount.
    /// </summary>
    IEnumerator RaiseOverTimeRoutine(float amount)
    {
        float time = 1;

        while (time > 0)
        {
            time -= Time.deltaTime;
            transform.position += Vector3.up * Time.deltaTime * amount;
            yield return null;
        }
    }

    IEnumerator MoveToHeightSequence(float h)
    {
        while (Mathf.Abs(transform.position.y - h) > 0.1f)
        {
            // Each frame covers roughly deltaTime of the remaining gap, so the approach slows as
            // it nears and ends within 0.1.
            transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, h, transform.position.z), Time.deltaTime * 1f);
            yield return null;
        }
    }

    public void SetHeightRelativeToTransform(float h, Transform t)
    {
        var pos = t.position;
        pos.y = t.position.y + h;
        transform.position = pos;
    }

    /// <summary>
    /// Clamped so speed never drops below zero.
    /// </summary>
    public void AdjustSpeed(float amount)
    {
        speed = Mathf.Max(speed + amount, 0f);
    }

    public void SetSpeedIncreaseMultiplier(float amount)
    {
        speedIncreaseRateMultiplier = amount;
    }

    /// <summary>
    /// With no argument the speed is set to zero.
    /// </summary>
    public void SetSpeed(string[] args)
    {
        if (args.Length == 0)
        {
            speed = 0;
            CommandConsole.Log("Goo Speed set to 0", false);
        }
        else
        {
            SetSpeed(float.Parse(args[0]));
            CommandConsole.Log("Goo Speed set to " + args[0], false);
        }
    }

    public void SetSpeed(float s)
    {
        speed = s;
    }

    /// <summary>
    /// No argument toggles. Otherwise Convert.ToBoolean parses the text.
    /// </summary>
    public void SetCanKill(string[] args)
    {
        if (args.Length == 0)
        {
            canKill = !canKill;
            CommandConsole.Log("Goo Kill set to " + canKill, false);
        }
        else
        {
            canKill = System.Convert.ToBoolean(args[0]);
            CommandConsole.Log("Goo Kill set to " + canKill, false);
        }
    }

    /// <summary>
    /// Marks each sound set's scaled range above the floor when selected.
    /// </summary>
    public override void DrawGizmos()
    {
        if (Drawing.GizmoContext.InSelection(this))
        {
            foreach (var set in audiosets)
            {
                if (set != null)
                {
                    Drawing.Draw.Cross(transform.position + (Vector3.up * set.maxDistance * maxDistanceMultiplier), Color.white);
                    Drawing.Draw.Label2D(transform.position + (Vector3.up * set.maxDistance * maxDistanceMultiplier) + (Vector3.up * .1f), set.name, Color.white);
                }
            }
        }
    }

    /// <summary>
    /// Multiplies rather than sets, so two calls of 0.5 in one frame give 0.25 until LateUpdate
    /// resets it.
    /// </summary>
    public void SetUpdateSpeedMultiplier(float s)
    {
        speedMultFrame *= s;
    }

    public void SetSpeedMultiplier(float s)
    {
        speedMult = s;
    }

    public void SetTargetVolume(float v)
    {
        volumeTarget = v;
    }

    public void SetActive(bool b)
    {
        active = b;
    }

    /// <summary>
    /// Height is stored relative to the player so it can be restored wherever the player is placed
    /// on load.
    /// </summary>
    [System.Serializable]
    public class SaveData
    {
        public float relativeHeight;
        public bool active;
        public float speed;
        public float speedMult;
    }

    public SaveData GetSaveData()
    {
        return new SaveData
        {
            relativeHeight = transform.position.y - ENT_Player.playerObject.transform.position.y,
            speed = speed,
            speedMult = speedMult,
            active = active
        };
    }

    /// <summary>
    /// Restores height relative to the player's current position, taking x and z from the player.
    /// </summary>
    public void LoadDataFromSave(SaveData gooData)
    {
        transform.position = ENT_Player.playerObject.transform.position + (Vector3.up * gooData.relativeHeight);
        speed = gooData.speed;
        speedMult = gooData.speedMult;
        active = gooData.active;
    }

    public float GetCurrentSpeed()
    {
        return speed;
    }

    /// <summary>
    /// Game mode, hard mode and level multipliers are not included.
    /// </summary>
    public float GetCurrentSpeedMult()
    {
        return speedMult * speedMultFrame;
    }

    public bool IsActive()
    {
        return active;
    }

    /// <summary>
    /// After a world offset, the floor is suspended for one second.
    /// </summary>
    public override void OffsetEntity(float amount)
    {
        base.OffsetEntity(amount);
        StartCoroutine(SuspendAfterOffset());
    }
    /// <summary>
    /// Counts overlapping suspensions so active is restored only when the last one ends.
    /// </summary>
    private int offsetSuspendCount;
    private bool activeBeforeOffset;
    IEnumerator SuspendAfterOffset()
    {
        // The prior state is captured only by the first suspension. Any SetActive call made during
        // a suspension is overwritten when it ends.
        if (offsetSuspendCount == 0) activeBeforeOffset = active;
        offsetSuspendCount++;
        active = false;
        yield return new WaitForSeconds(1);
        offsetSuspendCount--;
        if (offsetSuspendCount == 0) active = activeBeforeOffset;
    }
}
