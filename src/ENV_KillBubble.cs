/*
 * Grows or shrinks a spherical kill zone and kills the player whenever they are within the current
 * scale of its center, so scale acts as the radius. GrowTo restarts a coroutine that eases the
 * shared scale value, and Update copies it to the visual each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ENV_KillBubble : MonoBehaviour
{
    public bool active;
    public Transform bubbleTransform;
    public float growSpeed = 1;
    public float sizeChecker = 1;
    public Transform effectTransform;
    private float scale = 1;

    void Start()
    {
        scale = bubbleTransform.localScale.x;
        // Detaching from the parent keeps the bubble fixed in world space.
        transform.parent = null;
    }

    // Update is called once per frame
    void Update()
    {
        if(effectTransform)
            effectTransform.position = transform.position + (ENT_Player.playerObject.transform.position - transform.position).normalized * scale;

        bubbleTransform.localScale = Vector3.one * scale;

        if (Vector3.Distance(transform.position, ENT_Player.playerObject.transform.position) < scale) {
            ENT_Player.playerObject.Kill();
            Debug.Log("KillPlayer");
        }
    }

    public void GrowTo(float f)
    {
        StopAllCoroutines();
        StartCoroutine(ScaleTo(f));
    }

    IEnumerator ScaleTo(float f)
    {
        float startScale = scale;
        float targetScale = f;
        // Duration is |target - start| / growSpeed seconds: growing from 1 to 3 at growSpeed 1
        // takes two seconds. Equal values skip the loop, because curScaleTime starts at 0.
        float scaleTime = Mathf.Abs(targetScale - startScale);
        float curScaleTime = scaleTime;
        while (curScaleTime > 0) {
            curScaleTime -= Time.deltaTime * growSpeed;
            scale = Mathf.Lerp(targetScale, startScale, curScaleTime / scaleTime);
            yield return null;
        }
    }
}
