/*
 * Cycles a SpriteRenderer through the sprites of an animation chosen by name, starting with
 * startAnimationName.
 */
using System.Collections.Generic;
using UnityEngine;

public class UT_SpriteAnimator : MonoBehaviour
{
    [System.Serializable]
    public class SpriteAnimation
    {
        public string name;
        public List<Sprite> sprites;

        public float animationSpeed = 1;
    }

    public List<SpriteAnimation> animations;

    SpriteRenderer spriteRenderer;

    public string startAnimationName;

    SpriteAnimation currentAnimation;
    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

        SetAnimation(startAnimationName);
    }

    // Update is called once per frame
    void Update()
    {
        if (currentAnimation != null)
        {
            PlayAnimation();
        }
    }

    private void PlayAnimation()
    {
        // The frame comes from global time rather than the time the animation was set, so
        // switching does not restart at frame 0; speed 2 with 3 sprites at 2.6 s gives Repeat(5.2,
        // 3) = 2.2, which is frame 2.
        int i = Mathf.FloorToInt(Mathf.Repeat(Time.time* currentAnimation.animationSpeed, currentAnimation.sprites.Count));
        Sprite s = currentAnimation.sprites[i];
        spriteRenderer.sprite = s;
    }

    public void SetAnimation(string s)
    {
        // The first name match wins; an unknown name leaves the current animation unchanged, so
        // nothing plays until a match is found.
        foreach(SpriteAnimation a in animations)
        {
            if (a.name == s)
            {
                currentAnimation = a;
                break;
            }
        }
    }
}
