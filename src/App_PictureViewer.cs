/*
 * Shows a picture file in its window, using the file's attached sprite or else looking one up by
 * the file's data string, and sizes the window to the image.
 */
using UnityEngine;
using UnityEngine.UI;
public class App_PictureViewer : MonoBehaviour
{

    OS_Window window;
    Sprite picture;

    public Image image;

    RectTransform rectTransform;

    void Start()
    {
		window = GetComponent<OS_Window>();

        if(window.file.fileInfo.imageAssetData == null)
		    picture = OS_Manager.activeComputer.resources.GetPicture(window.file.fileInfo.data);
        else
            picture = window.file.fileInfo.imageAssetData;

        image.sprite = picture;

        rectTransform = GetComponent<RectTransform>();

        // Pictures 100 pixels wide or narrower are shown at double size, so 64x48 becomes 128x96.
        if(picture.rect.width > 100)
        {
			rectTransform.sizeDelta = new Vector2(picture.rect.width, picture.rect.height);
        }
        else
        {
			rectTransform.sizeDelta = new Vector2(picture.rect.width*2, picture.rect.height*2);
			
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
