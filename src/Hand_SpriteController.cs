/*
 * Caches the object's SpriteRenderer each time it is enabled, so SetColor can tint it; SetColor
 * does nothing until that cache is filled.
 */
using UnityEngine;

public class Hand_SpriteController : MonoBehaviour
{
    SpriteRenderer sprite;
    public string spriteName;


    private void OnEnable()
    {
        sprite = gameObject.GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void SetColor(Color c)
    {
        if(sprite == null)
        {
            return;
        }
        sprite.color = c;
    }
}
