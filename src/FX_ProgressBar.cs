/*
 * Drives the _Amount shader value of whichever sprite, mesh or UI image material it finds first,
 * fed through the static SetBarValue action that every enabled bar subscribes to. Because amount
 * is static, all bars share one value, and a UI image bar jumps to full opacity on each update and
 * then fades out.
 */
using UnityEngine;

public class FX_ProgressBar : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private MeshRenderer meshRenderer;
    private UnityEngine.UI.Image imageRenderer;
    private Material mat;

    public static float amount;
    private float opacity = 0;

    public static System.Action<float> SetBarValue;

    private void OnEnable()
    {
        SetBarValue += SetValue;
    }

    private void OnDisable()
    {
        SetBarValue -= SetValue;
    }
    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        meshRenderer = GetComponent<MeshRenderer>();
        imageRenderer = GetComponent<UnityEngine.UI.Image>();

        if (spriteRenderer)
        {
            mat = spriteRenderer.material;
        }

        else if (meshRenderer)
        {
            mat = meshRenderer.material;
        }

        else if (imageRenderer)
        {
            mat = imageRenderer.material;
        }
    }
    void Update()
    {
        if (mat)
        {
            mat.SetFloat("_Amount", amount);
        }

        if (imageRenderer)
        {
            Color c = imageRenderer.color;
            c.a = opacity;
            imageRenderer.color = c;
        }

        if (opacity > 0)
        {
            // Opacity drops by one per second, so a bar fades out about one second after its last
            // SetValue.
            opacity -= Time.deltaTime;
        }
    }

    public void SetValue(float a)
    {
        if (mat)
        {
            amount = a;
        }

        opacity = 1;
    }
}
