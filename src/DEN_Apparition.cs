/*
 * Shows a sprite picked at random from randomSprites on each enable and drifts the object on X and
 * Z around its position at that moment using time-driven Perlin noise.
 */
using Drawing;
using Pathfinding;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class DEN_Apparition : MonoBehaviour
{
    public float wanderAmount = 2f; // how much the sprite position changes
    public float wanderSpeed = 1f; // how quickly the sprite position changes

    public SpriteRenderer apparitionSprite;
    Transform apparitionTransform;
    public List<Sprite> randomSprites;

    Vector3 startPosition;

    #region Main

    private void OnEnable()
    {
        apparitionSprite.sprite = randomSprites[Random.Range(0, randomSprites.Count)];
        startPosition = transform.position;
    }

    void Update()
    {
        Vector2 noise = new Vector2(Mathf.PerlinNoise(startPosition.y - Time.time * wanderSpeed, startPosition.x - Time.time * wanderSpeed), Mathf.PerlinNoise(startPosition.x + Time.time * wanderSpeed, startPosition.y + Time.time * wanderSpeed));
        // Perlin output sits roughly in 0 to 1, so subtracting 0.5 centres it on zero; with
        // wanderAmount 2 the offset spans about -1 to 1.
        noise = (noise - (Vector2.one * 0.5f));

        transform.position = startPosition + new Vector3(noise.x, 0, noise.y) * wanderAmount;
    }
    #endregion
}
