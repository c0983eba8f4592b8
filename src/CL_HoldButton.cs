/*
 * Implements a hold-to-fill control. Pressing starts a hold, and while held with holdUntil set,
 * Update moves curValue by useSpeed per second in the current direction and reports it through
 * progressEvent. Passing maxValue or dropping below minValue fires finishEvent, marks hasFinished,
 * stops the hold and clamps curValue to that bound. Releasing through StopInteract ends an ongoing
 * hold, fires failEvent when the value is not past maxValue and can zero the value. flipFlop
 * reverses direction on each press, so alternate presses fill and drain.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CL_HoldButton : MonoBehaviour, Clickable, ValueControl
{
    public UnityEvent activeEvent;
    public UnityEvent stopEvent;
    public UnityEvent finishEvent;
    public UnityEvent failEvent;

    [HideInInspector]
    public bool hasBeenPressed = false;

    public int maxPresses = 0;

    int presses;

    internal bool cooldown = false;
    public bool active = true;
    public bool canUse = true;

    public bool projectilesCanPress = true;

    [Header("Audio")]
    public AudioClip pressSound;
    public AudioClip letgoSound;

    [Header("Materials")]
    public int materialIndex;
    public Material unpressedMaterial;
    public Material pressedMaterial;
    public Material inactiveMaterial;
    MeshRenderer rendererComponent;

    public bool holdUntil;
    public float maxValue = 1;

    public float useSpeed = 1;

    /// <summary>
    /// Sign of the fill: 1 raises curValue, -1 lowers it.
    /// </summary>
    float direction = 1;

    public float curValue;
    public float minValue;
    bool holding;
    ENT_Player player;

    public bool resetOnStop;

    public bool flipFlop;

    public bool disableOnFinish;
    [HideInInspector]
    public bool hasFinished;

    public UnityEvent<float> progressEvent;

    void Start()
    {
        rendererComponent = GetComponent<MeshRenderer>();

        ChooseMaterial();
    }

    public void Update()
    {
        if(holding && holdUntil)
        {
            // The bound is tested before the step, so a finish happens the frame after curValue
            // crosses it; that frame still sends the clamped value to progressEvent and then adds
            // one more step to curValue.
            if(curValue > maxValue)
            {
                if(disableOnFinish)
                    canUse = false;

                finishEvent.Invoke();

                hasFinished = true;

                Stop();

                curValue = maxValue;
            }

            // Reached when direction is -1, as with flipFlop after an odd number of presses, or
            // when useSpeed is negative.
            if(curValue < minValue)
            {
                if (disableOnFinish)
                    canUse = false;

                finishEvent.Invoke();

                hasFinished = true;
                Stop();
                curValue = minValue;
            }

            progressEvent.Invoke(curValue);

            curValue += Time.deltaTime * direction * useSpeed;
        }
    }

    //integrate other events to activate button from a distance
    public virtual void Interact()
    {
        if (maxPresses > 0 && presses >= maxPresses)
            return;

        if (!active)
            return;

        // Flipped before the press is counted, so the first press of a flipFlop button drains
        // rather than fills.
        if (flipFlop)
            direction *= -1;

        presses++;

        hasBeenPressed = true;
        holding = true;

        AudioManager.PlaySound(pressSound, transform.position);

        ChooseMaterial();

        activeEvent.Invoke();
    }

    public void Interact(ENT_Player p, ENT_Player.Hand hand)
    {
        Interact();
        player = p;
    }

    public void StopInteract(ENT_Player p, string s = "")
    {
        // Captured before Stop clears holding, so failEvent fires only for a release that ended a
        // hold, not after a hold already ended by finishing.
        bool wasHolding = holding;
        if (wasHolding)
            Stop();
        player = null;


        // Releasing mid-hold counts as failure unless curValue is above maxValue.
        if (wasHolding && curValue <= maxValue)
            failEvent.Invoke();


        // Resets to zero, not to minValue.
        if (resetOnStop)
            curValue = 0;
    }

    void Stop()
    {
        presses++;

        AudioManager.PlaySound(letgoSound, transform.position);

        holding = false;
        ChooseMaterial();

        stopEvent.Invoke();
    }

    public void SetValue(float v)
    {
        curValue = v;
    }

    public void SetInteractable(bool b)
    {
        active = b;

        ChooseMaterial();
    }

    public ObjectTagger GetTagger()
    {
        return gameObject.GetComponent<ObjectTagger>();
    }

    /// <summary>
    /// A held button refuses a second interaction until released; canUse is the flag
    /// disableOnFinish clears.
    /// </summary>
    public bool CanInteract(ENT_Player p, ENT_Player.Hand curHand)
    {
        if (!canUse)
            return false;

        if (holding)
            return false;

        if (presses >= maxPresses && maxPresses > 0)
            return false;

        return active;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    internal virtual void ChooseMaterial()
    {
        if (active)
        {
            // An exhausted limit shows inactiveMaterial even while active; otherwise the hold
            // state picks the pressed or unpressed material.
            if (maxPresses > 0 && presses >= maxPresses)
            {
                SetMaterial(inactiveMaterial);
                return;
            }

            if (holding)
                SetMaterial(pressedMaterial);
            else
                SetMaterial(unpressedMaterial);
        }
        else
        {
            SetMaterial(inactiveMaterial);
        }
    }

    public void SetMaterial(Material mat)
    {
        if (rendererComponent == null)
            return;

        if (mat == null)
            return;

        //apply the material to the renderer
        var materials = rendererComponent.materials;
        // The copied material array gets one slot replaced and is written back; materialIndex must
        // be a valid slot.
        materials[materialIndex] = mat;
        rendererComponent.SetMaterials(materials.ToList());
    }
}
