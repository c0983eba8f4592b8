using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class CL_ToggleButton : CL_Button {
    public bool state;
    
    public UnityEvent onEvent;
    public UnityEvent offEvent;

    [Header("Audio")]
    public AudioClip onSound;
    public AudioClip offSound;

    [Header("Materials")]
    public Material offMaterial;
    
    public override void Interact() {
        base.Interact();
        Toggle();
    }

    public override void Interact(ENT_Player p, string s = "")
    {
        base.Interact(p, s);
    }

    private void Toggle() 
    {
        state = !state;
        if (state)
        {
            onEvent.Invoke();
            AudioManager.PlaySound(onSound, transform.position);
        }
        else
        {
            offEvent.Invoke();
            AudioManager.PlaySound(offSound, transform.position);
        }

        ChooseMaterial();
    }

    internal override void ChooseMaterial()
    {
        if (active && !(cooldown && inactiveMaterialOnCooldown))
        {
            if (!state)
                SetMaterial(offMaterial);
            else
                SetMaterial(activeMaterial);
        }
        else
        {
            SetMaterial(inactiveMaterial);
        }
    }

    public void SetState(bool b)
    {
        state = b;
        if (state)
        {
            onEvent.Invoke();
            AudioManager.PlaySound(onSound, transform.position);
        }
        else
        {
            offEvent.Invoke();
            AudioManager.PlaySound(offSound, transform.position);
        }

        ChooseMaterial();
    }

    public void SetStateWithoutEvent(bool b)
    {
        state = b;
        ChooseMaterial();
    }
}
