/*
 * Turns a clickable object into a press button with an optional press limit and a short cooldown
 * between presses. Interact checks the cooldown, the limit and the active state, counts the press,
 * starts the Cooldown coroutine and fires activeEvent. The coroutine sets the cooldown flag around
 * a wait and refreshes the material at both ends. ChooseMaterial picks the shown material from
 * active, cooldown and presses, and SetMaterial swaps one slot of the renderer. Reset clears the
 * press count so a limited button can be used again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class CL_Button : MonoBehaviour, Clickable
{
    [Header("Events")]
    public UnityEvent activeEvent;
    [HideInInspector]
    public bool hasBeenPressed = false;

    /// <summary>
    /// Zero or less means unlimited presses; with 3, the fourth Interact and CanInteract both
    /// refuse.
    /// </summary>
    public int maxPresses = 0;

    int presses;

    internal bool cooldown = false;

    public bool active = true;

    public float pressCooldown = 0.05f;

    public bool projectilesCanPress = true;
    public bool hammerCanPress = true;

    [Header("Audio")]
    public AudioClip pressSound;
    public AudioClip cooldownEndSound;

    [Header("Materials")]
    public int materialIndex;

    public bool inactiveMaterialOnCooldown;

    public Material activeMaterial;
    public Material inactiveMaterial;

    MeshRenderer rendererComponent;

    void Start()
    {
        rendererComponent = GetComponent<MeshRenderer>();

        ChooseMaterial();
    }

    //integrate other events to activate button from a distance
    public virtual void Interact()
    {
        if (cooldown)
            return;

        if (maxPresses > 0 && presses >= maxPresses)
            return;

        if (!active)
            return;

        presses++;

        // StartCoroutine runs the coroutine up to its first yield, so the cooldown flag is already
        // set when activeEvent fires and a listener calling Interact again is refused.
        StartCoroutine(Cooldown());
        activeEvent.Invoke();

        hasBeenPressed = true;

        AudioManager.PlaySound(pressSound, transform.position);
    }

    public virtual void Interact(ENT_Player p, string s = "")
    {
        Interact();
    }

    IEnumerator Cooldown()
    {
        cooldown = true;

        ChooseMaterial();

        yield return new WaitForSeconds(pressCooldown);

        cooldown = false;

        ChooseMaterial();

        AudioManager.PlaySound(cooldownEndSound, transform.position);
    }

    public void Reset()
    {
        hasBeenPressed = false;

        presses = 0;

        ChooseMaterial();
    }

    public bool CanInteract(ENT_Player p, ENT_Player.Hand curHand)
    {
        if (cooldown)
            return false;

        if (presses >= maxPresses && maxPresses > 0)
            return false;

        return active;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public ObjectTagger GetTagger()
    {
        return gameObject.GetComponent<ObjectTagger>();
    }

    public void SetInteractable(bool b)
    {
        active = b;

        ChooseMaterial();
    }

    internal virtual void ChooseMaterial()
    {
        // Inactive always wins; when active, a cooldown (if opted in) or an exhausted limit shows
        // inactiveMaterial, otherwise activeMaterial.
        if (active)
        {
            if (cooldown && inactiveMaterialOnCooldown)
            {
                SetMaterial(inactiveMaterial);
                return;
            }

            if (maxPresses > 0 && presses >= maxPresses)
            {
                SetMaterial(inactiveMaterial);
                return;
            }

            SetMaterial(activeMaterial);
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
        // materials returns a copy of the array, so the edited array has to be written back;
        // materialIndex must lie inside the renderer's material count.
        materials[materialIndex] = mat;
        rendererComponent.SetMaterials(materials.ToList());
    }
}
