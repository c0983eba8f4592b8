/*
 * Animates the scan window each frame on unscaled time: a background image is swapped about once a
 * second and a foreground overlay every half second (at imageSpeed 1), each swap playing a random
 * clip, zooming its image and giving the crosshair a new target position or tilt to ease toward.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class App_SavePage_Scan : MonoBehaviour
{
    public Transform crosshair;
    public Image image;
    public Image foreground;
    public List<Sprite> sprites;
    public List<Sprite> foregroundSprites;
    public List<AudioClip> imageAudio;
    private Vector3 crosshairTarget;
    private float crosshairRotation;
    /// <summary>
    /// Starting at 1 makes the first frame swap the image at once; foreground starts at 0.3, so its
    /// first swap follows after 0.2 s.
    /// </summary>
    private float imageTime = 1f;
    private float foregroundTime = 0.3f;

    public float imageSpeed = 1f;

    // Start is called before the first frame update
    void Start()
    {
        crosshairTarget = Vector3.Scale(Random.insideUnitSphere, new Vector3(250, 150, 0));
    }

    // Update is called once per frame
    void Update()
    {
        imageTime += Time.unscaledDeltaTime * imageSpeed;
        foregroundTime += Time.unscaledDeltaTime * imageSpeed;

        if (imageTime >= 1)
        {
            image.sprite = sprites[Random.Range(0, sprites.Count)];
            imageTime = 0;
            if (imageAudio != null && imageAudio.Count > 0)
            {
                AudioManager.PlayUISound(imageAudio[Random.Range(0, imageAudio.Count)], 1, 1);
            }
            crosshairTarget = Vector3.Scale(Random.insideUnitSphere, new Vector3(250, 150, 0));
        }
        if (foregroundTime >= 0.5f)
        {
            foreground.sprite = foregroundSprites[Random.Range(0, foregroundSprites.Count)];
            foregroundTime = 0;
            if (imageAudio != null && imageAudio.Count > 0)
            {
                AudioManager.PlayUISound(imageAudio[Random.Range(0, imageAudio.Count)], 0.5f, 1.5f);
            }
            crosshairRotation = Random.Range(-15, 15);
        }

        // Lerp clamps its factor to 0..1, and foregroundTime resets at 0.5, so the foreground
        // peaks near scale 1.1 while the image reaches 1.3.
        foreground.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.2f, foregroundTime);
        image.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 1.3f, imageTime);

        if (crosshair != null)
        {
            crosshair.localPosition = Vector3.Lerp(crosshair.localPosition, crosshairTarget, Time.unscaledDeltaTime * 4);
            crosshair.rotation = Quaternion.Lerp(crosshair.rotation, Quaternion.Euler(0, 0, crosshairRotation), Time.unscaledDeltaTime * 5);
        }
    }
}
