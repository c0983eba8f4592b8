/*
 * Drives a fissure's shader and sounds through a small state machine of none, peeked, open and
 * peered, and reacts to the player's blinks. Peek and Open set a target opening that Update eases
 * toward and passes to the material. A blink while open widens the fissure to 3 and marks it
 * peeled, and half a second later Update returns it to 1 through OnBlinkEnd. A blink teleport
 * while open flashes the screen and fires onBlinkTeleport.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.Events;
using Febucci.UI;

public class ENV_WarpFissure : MonoBehaviour, Blinkable
{
    private Material fissureMaterial;
    public float fissureOpen;
    private float curFissureOpen;
    public UnityEvent onBlinkTeleport;
    public UT_AudioClipHandler clipHandler;
    private bool peeled;
    private float peelTime;
    public UT_AudioEffects loopEffects;

    private FissureState fissureState;
    public enum FissureState
    {
        none,
        peeked,
        open,
        peered
    }
    // Start is called before the first frame update
    void Start()
    {
        fissureMaterial = GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        // Each frame covers a deltaTime fraction of the remaining gap. A fully open value of 1
        // drives depth to 13 and brightness to 23.
        curFissureOpen = Mathf.Lerp(curFissureOpen, fissureOpen, Time.deltaTime);
        fissureMaterial.SetFloat("_Depth", curFissureOpen * 13f);
        fissureMaterial.SetFloat("_Bright", curFissureOpen * 23f);
        // The countdown runs only while peeled, and OnBlinkEnd is called once it expires.
        if(peelTime > 0 && peeled)
        {
            peelTime -= Time.deltaTime;
        }
        else if(peelTime <= 0 && peeled)
        {
            OnBlinkEnd();
        }
    }

    public void SetFissureOpenAmount(float f)
    {
        fissureOpen = f;
    }

    public void PeekFissure()
    {
        if(fissureState == FissureState.none)
        {
            fissureState = FissureState.peeked;
            // A peek value of 0.06 stays under the 0.1 threshold, so blinks at a merely peeked
            // fissure neither peel it nor teleport.
            fissureOpen = 0.06f;
            clipHandler.PlaySound("fissure:peek");
            loopEffects.SetVolume(0.3f);
        }
    }

    public void OpenFissure()
    {
        if (fissureState == FissureState.peeked || fissureState == FissureState.none)
        {
            // Once the console cheat flag is set, opening shows a tip and leaves the state
            // unchanged.
            if (CheckCheated())
            {
                return;
            }
            fissureState = FissureState.open;
            fissureOpen = 1f;
            clipHandler.PlaySound("fissure:open");
            loopEffects.SetVolume(0.7f);
        }
    }


    public void OnBlinkStart()
    {
        // This is reset on every blink start, so further blinks during a peel extend it.
        peelTime = 0.5f;
        if (fissureOpen > 0.1f && !peeled)
        {
            fissureState = FissureState.peered;
            fissureOpen = 3f;
            clipHandler.PlaySound("fissure:peel");
            peeled = true;
            loopEffects.SetVolume(0.8f);
        }
    }

    public void OnBlinkEnd()
    {
        if (fissureOpen > 0.1f && peeled)
        {
            fissureState = FissureState.open;
            fissureOpen = 1f;
            peeled = false;
            loopEffects.SetVolume(0.6f);
        }
    }

    public void OnBlinkTeleport()
    {
        if(fissureOpen > 0.1f)
        {
            fissureState = FissureState.open;
            clipHandler.PlaySound("fissure:use");
            CL_UIManager.instance.FlashVignette("whiteout");

            onBlinkTeleport.Invoke();
        }
    }

    public bool CheckCheated()
    {
        if(CommandConsole.hasCheated)
        {
            CL_UIManager.instance.tipHeader.ShowText("Huh? looks like you cheated or something?");
            return true;
        }

        return false;
    }

}
