/*
 * A readable note held in the hand. Initialize fills its text and sprite from the item's data
 * modules. While it is in use, Update eases the note in front of the camera and scales it up by
 * useScale; otherwise it eases back to its start pose. The static currentActiveNote lets only the
 * most recently used note come forward.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class HandItem_Note : HandItem
{
    public List<Sprite> noteImages;

    public Transform handRoot;
    public SpriteRenderer noteObject;
    public TMP_Text text;
    public float useScale = 1.5f;
    bool isUsing;

    Vector3 noteStartScale, noteStartPosition;

    float zPos;

    UT_AudioClipHandler clipHandler;

    public static HandItem_Note currentActiveNote;

    public override void Initialize(Item i, ENT_Player.Hand h)
    {
        base.Initialize(i, h);

        var textMods = item.GetAllDataModulesByType<Item_Data_Text>();

        string textString = "";

        // Text comes from the first Item_Data_Text module, falling back to the "text" data string
        // when there is none.
        if (textMods == null || textMods.Count == 0)
        {
            textString = item.GetFirstDataStringByType("text", true);
        }
        else
        {
            textString = textMods[0].GetText();
        }

        var spriteMods = item.GetAllDataModulesByType<Item_Data_HandSprite>();

        if(spriteMods != null && spriteMods.Count > 0)
        {
            noteObject.sprite = spriteMods[0].handSprite;
        }

        text.text = textString.TrimStart();

        // When the hand item is mirrored with a negative x scale, the note sprite is flipped back
        // so it doesn't show mirrored.
        if(transform.localScale.x < 0)
        {
            noteObject.transform.localScale = new Vector3(-1, 1, 1);
        }

        // The rest pose is captured here, and Update's return lerp always aims at it.
        noteStartPosition = handRoot.localPosition;
        noteStartScale = handRoot.localScale;

        // When raised, hand 0's note sits 0.05 units nearer the camera; other hands use an offset
        // of 0.
        if (h.id == 0)
        {
            zPos = -0.05f;
        }

        clipHandler = GetComponent<UT_AudioClipHandler>();
    }
    
    public override void Use()
    {
        base.Use();
        isUsing = true;
        currentActiveNote = this;

        if (clipHandler != null)
        {
            clipHandler.PlaySound("note:examine");
        }
        
    }

    public override void StopUse()
    {
        base.StopUse();
        isUsing = false;

        if(currentActiveNote == this)
        {
            currentActiveNote = null;
        }

        if (clipHandler != null)
        {
            clipHandler.PlaySound("note:examine");
        }
    }

    private void Update()
    {
        if (isUsing && currentActiveNote == this)
        {
            Vector3 posMod = ENT_Player.playerObject.cam.transform.forward * zPos;

            // The target is one unit ahead of the camera plus the zPos offset. Lerping by
            // deltaTime*5 closes about 8% of the gap per frame at 60 fps.
            handRoot.position = Vector3.Lerp(handRoot.position, ENT_Player.playerObject.cam.transform.position + ENT_Player.playerObject.cam.transform.forward + posMod, Time.deltaTime * 5);
            handRoot.localScale = Vector3.Lerp(handRoot.localScale, noteStartScale * useScale, Time.deltaTime * 5);
        }
        else
        {
            handRoot.localPosition = Vector3.Lerp(handRoot.localPosition, noteStartPosition, Time.deltaTime * 5);
            handRoot.localScale = Vector3.Lerp(handRoot.localScale, noteStartScale, Time.deltaTime * 5);
        }
    }
}
