/*
 * A desktop icon for one entry in the simulated filesystem. Initialize binds it to a FileInfo
 * record, fills in the default icon and window from the filesystem's type table, and places it at
 * the record's position. A second left click within dClickTime, or a submit, calls OpenFile, which
 * creates or re-shows the record's app window; for folders it also fills that window with the
 * record's children. Dragging moves the icon, keeps fileInfo.position in step, and moves it into
 * any folder window under the pointer unless that folder lies inside this one. Each frame, Update
 * eases the icon and label tint toward a colour picked from the open and selected flags.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OS_File : Selectable, ISelectHandler, IPointerClickHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IEndDragHandler, OSPointerClickHandler, ISubmitHandler, IDeselectHandler
{
    OS_Manager os;
    public bool canDrag = true;
    public bool selectable = true;
    public string itemName;
    public OS_Filesystem.FileInfo fileInfo;
    /// <summary>
    /// Tint used while open: OpenFile sets it to grey and CloseFile sets it back to white.
    /// </summary>
    private Color targetColor = Color.white;
    private Color currentColor = Color.white;
    /// <summary>
    /// Set by OnBeginDrag and cleared by OnEndDrag; OnDrag moves the icon only while it is true.
    /// </summary>
    bool dragging;

    bool selected;
    public bool open;

    RectTransform currentContainer;


    Image sprite;
    public InputField nameText;
    public RectTransform nameTextBackplate;

    Transform parent;
    OS_Folder parentFolder;

    /// <summary>
    /// Seconds since the last left click. Initialize starts it at 1, so with the default dClickTime
    /// of 0.5 the first click can never count as a double click.
    /// </summary>
    float cTime;
    public float dClickTime = 0.5f;
    /// <summary>
    /// Distance from the mouse to the icon, taken when a drag starts, so the icon keeps its grip
    /// point instead of jumping to the pointer.
    /// </summary>
    Vector2 offset;
    /// <summary>
    /// Random GUID made in Initialize and passed to CreateAppWindow as this icon's window id.
    /// </summary>
    string id;
    private void Update()
    {
        if (open)
        {
            // A lerp factor of deltaTime * 15 covers about a quarter of the remaining gap per
            // frame at 60 fps (1/60 * 15 = 0.25), so colour changes fade over a few frames. Open
            // wins over selected, which shows red.
            currentColor = Color.Lerp(currentColor, targetColor, Time.deltaTime * 15);
        }
        else if (selected)
        {
            currentColor = Color.Lerp(currentColor, Color.red, Time.deltaTime * 15);
        }
        else
        {
            currentColor = Color.Lerp(currentColor, Color.white, Time.deltaTime * 15);

        }
        if (sprite)
        {
            sprite.color = currentColor;
        }

        // ColorBlock is a struct, so it has to be copied, edited and assigned back for the label's
        // normal colour to change.
        ColorBlock b = nameText.colors;
        b.normalColor = currentColor;
        nameText.colors = b;
        
        cTime += Time.deltaTime;
    }
    public void Initialize(OS_Filesystem.FileInfo info, OS_Folder folder, OS_Manager osMan)
    {
        


        // With no manager passed in, the static active computer is used.
        if (osMan == null)
        {
            os = OS_Manager.activeComputer;

        }
        else
        {
            os = osMan;

        }

        // Type defaults apply only on a record's first initialization, and only when
        // useCustomFiletype is false. The lookup uses the enum name, such as "folder", and falls
        // back to the first default entry. An icon already on the record is kept, but the window
        // asset is always replaced.
        if (!info.hasInitialized)
        {
            if (!info.useCustomFiletype)
            { Debug.Log(info.type.ToString()); 
                var iconInfo = os.GetFilesystem().GetDefaultFiletype(info.type.ToString());
                if (info.icon == null)
                {
                    info.icon = iconInfo.icon;
                    info.openIcon = iconInfo.openIcon;
                }
                info.windowAsset = iconInfo.windowAsset;
            }
        }
        

        

        sprite = GetComponent<Image>();
        currentContainer = transform.parent.GetComponent<RectTransform>();
        cTime = 1;
        fileInfo = info;
        // With useWorldPosition set, the position given at Instantiate is kept and written back
        // into the record as an anchored position. The flag is then cleared, so later
        // initializations use the stored position.
        if (!fileInfo.useWorldPosition)
        {
            GetComponent<RectTransform>().anchoredPosition = fileInfo.position;
        }
        else
        {
            fileInfo.useWorldPosition = false;
            fileInfo.position = GetComponent<RectTransform>().anchoredPosition;
        }
        
        fileInfo.fileObject = this;
        itemName = fileInfo.name;
        transform.name = fileInfo.name + "_File";
        nameText.text = itemName;

        // Backplate is the label's preferred width plus 4 pixels, with a fixed height of 14.
        nameTextBackplate.sizeDelta = new Vector2(nameText.preferredWidth + 4, 14);
        sprite.sprite = info.icon;
        parent = transform.parent;
        parentFolder = folder;

        // The parent link is set only when the containing folder window belongs to an icon;
        // otherwise fileInfo.parent is left unchanged.
        if (folder != null && folder.file != null)
        {
            fileInfo.parent = folder.file.fileInfo;
 

        }

        transform.localScale = Vector3.one;
        id = System.Guid.NewGuid().ToString();

        // openOnInitialize takes effect only once, because hasInitialized is set afterward, so
        // recreating the icon does not reopen its window.
        if (!info.hasInitialized)
        {
            if (info.openOnInitialize)
            {
                OpenFile();
            }
            info.hasInitialized = true;
        }
    }

    

    /// <summary>
    /// Does nothing if already open. Otherwise it marks the icon open and selected, then, if the
    /// record has a window asset, either reactivates and renames the stored targetWindow or creates
    /// a new one. A newly created folder window is filled with the record's children. The window is
    /// then bound to this icon and brought to the front.
    /// </summary>
    public void OpenFile()
    {
        if (open) { return; }
        
        sprite.sprite = fileInfo.openIcon;
        targetColor = Color.grey;


        open = true;
        selected = true;



        if (fileInfo.windowAsset)
        {

            if (fileInfo.targetWindow == null)
            {
                fileInfo.targetWindow = os.CreateAppWindow(fileInfo.windowAsset, id);
                if (fileInfo.type == OS_Filesystem.FileInfo.fileType.folder )
                {
                    
                    Debug.Log(fileInfo.targetWindow);
                    Debug.Log(fileInfo.targetWindow.GetComponent<OS_Folder>());
                    Debug.Log(fileInfo); 
                    Debug.Log(fileInfo.children);
                    fileInfo.targetWindow.GetComponent<OS_Folder>().CreateFiles(fileInfo.children);
                    // Places the new window 15 units right of and above the containing folder
                    // window, relying on parentFolder having been set by Initialize or
                    // MoveIntoFolder.
                    fileInfo.targetWindow.transform.position = (Vector2)parentFolder.transform.position + new Vector2(15,15);
                }
            }
            else
            {
                fileInfo.targetWindow.gameObject.SetActive(true);
                fileInfo.targetWindow.SetWindowName(fileInfo.name);


            }

            fileInfo.targetWindow.OpenApp(this);
            fileInfo.targetWindow.file = this;
            fileInfo.targetWindow.transform.SetAsLastSibling();
        }
        OS_Manager.soundPlayer.PlaySound("os:click");

    }


    /// <summary>
    /// Resets the flags and icon only; hiding or closing the window is left to callers such as
    /// OS_Folder.CloseApp.
    /// </summary>
    public void CloseFile()
    {
        open = false;
        fileInfo.open = false;
        targetColor = Color.white;
        selected = false;
        sprite.sprite = fileInfo.icon;
    }


    /// <summary>
    /// Depth first: child icons close before this one. With a null children list, nothing is
    /// closed, not even this icon.
    /// </summary>
    internal void CloseFileRecursive()
    {
        if (fileInfo.children == null) { return; }
        foreach(var childInfo in fileInfo.children)
        {
            if (childInfo != null && childInfo.fileObject != null)
            {
                childInfo.fileObject.CloseFileRecursive();
            }
        }
        if (open)
        {
             CloseFile();
        }
    }

    /// <summary>
    /// The icon is reparented first so the anchored position read next is relative to the new
    /// contents. The location is built as folder.location + windowName + "/", for example
    /// "Desktop/" + "Docs" gives "Desktop/Docs/". Removal must use the old parentFolder, so it
    /// comes before parentFolder is reassigned.
    /// </summary>
    public void MoveIntoFolder(OS_Folder folder)
    {
        transform.SetParent(folder.contents.transform);
        parent = transform.parent;
        fileInfo.position = GetComponent<RectTransform>().anchoredPosition;
        fileInfo.location = folder.location + folder.windowName + "/";
        parentFolder.RemoveFile(fileInfo);
        folder.AddFile(fileInfo);
        parentFolder = folder;

      

        if (folder != null && folder.file != null)
        {
            fileInfo.parent = folder.file.fileInfo;


        }
    }
    

    public void RemoveFromFolder()
    {
        
    }

    /// <summary>
    /// Closes the icon if either open flag is set, then has the parent record remove the entry and
    /// destroy this object; fileInfo.parent must be set.
    /// </summary>
    public void DeleteFile()
    {
        if (fileInfo.open || open)
        {
            CloseFile();
        }

        fileInfo.parent.DeleteChild(fileInfo);
        

        
    }

  

    public void OSPointerClick(PointerEventData eventData)
    {
        

    }

    public override void OnSelect(BaseEventData eventData)
    {
        selected = true;
        base.OnSelect(eventData);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        selected = false;
        base.OnDeselect(eventData);

    }

    public void OnSubmit(BaseEventData eventData)
    {
        OpenFile();
    }

    

    /// <summary>
    /// A left click flashes grey until Update's tint takes over the next frame. It opens the file
    /// if it comes within dClickTime of the previous left click, then restarts the timer. The click
    /// sound plays for any button.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            sprite.color = Color.grey;
            if (cTime <= dClickTime)
            {
                OpenFile();

            }
            cTime = 0;
        }
        OS_Manager.soundPlayer.PlaySound("os:click");

    }

    public void OnDrag(PointerEventData eventData)
    {
        
            // Icons that are open, or whose record is open, stay where they are.
            if (canDrag && !open && dragging && !fileInfo.open)
            {
            transform.position = OS_Manager.mousePosition + offset;
            fileInfo.position = GetComponent<RectTransform>().anchoredPosition;
            // The move is refused when this icon's record is an ancestor of the target folder's
            // record, so a folder cannot be dropped into a window inside its own subtree. Dragging
            // over the current folder runs MoveIntoFolder again, which AddFile's duplicate check
            // absorbs.
            if (RaycastUtilities.PointerIsOverUI(eventData.position, "Folder", "OS"))
            {
                

                OS_Folder newFolder = RaycastUtilities.UIRaycast(eventData.position, "Folder", "OS").transform.GetComponent<OS_Folder>();
                if (newFolder != null)
                {
                    if (newFolder.file != null && IsParent(fileInfo, newFolder.file.fileInfo))
                    {
                        
                    }
                    else
                    {
                        
                        MoveIntoFolder(newFolder);
                        
                    }

                }
            }

          


        }
        
        
    }

    public void OnBeginDrag(PointerEventData eventData)
    {

            offset = (Vector2)transform.position - OS_Manager.mousePosition;
            transform.SetAsLastSibling();
            OS_Manager.soundPlayer.PlaySound("os:drag-start");
            dragging = true;

    }

    /// <summary>
    /// Clamps the anchored y to at most -20, so a drop at y = 5 ends at y = -20; both the transform
    /// and the record get the clamped value.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        if (GetComponent<RectTransform>().anchoredPosition.y > -20)
        {
            Vector2 p = GetComponent<RectTransform>().anchoredPosition;
            p = new Vector3(p.x, -20);
            fileInfo.position = p;
            GetComponent<RectTransform>().anchoredPosition = p;
        }
        dragging = false;
        OS_Manager.soundPlayer.PlaySound("os:drag-end");

    }

    /// <summary>
    /// Renames both the record and the GameObject. The backplate width here comes from the input
    /// field's text component.
    /// </summary>
    public void SetText(string s)
    {
        fileInfo.name = s;
        itemName = fileInfo.name;
        transform.name = fileInfo.name + "_File";

        nameTextBackplate.sizeDelta = new Vector2(nameText.textComponent.preferredWidth + 4, 14);
        
        
    }
    public void ResetBackerWidth()
    {
        nameTextBackplate.sizeDelta = new Vector2(nameText.preferredWidth + 4, 14);
    }

    /// <summary>
    /// Depth-first search through the children lists; returns true if target appears anywhere in
    /// the subtree, and false for a null or empty list.
    /// </summary>
    public bool IsDescendant(OS_Filesystem.FileInfo target, List<OS_Filesystem.FileInfo> children)
    {
        if (children == null || children.Count == 0)
            return false;

        foreach (var child in children)
        {
            if (child == target)
                return true;

            if (child.children != null && child.children.Count > 0 && IsDescendant(target, child.children))
                return true;
        }

        return false;
    }


    /// <summary>
    /// Walks up from targetChild.parent and returns true if targetParent is any ancestor, not only
    /// the direct parent. The search starts one level up, so a record is never its own parent. It
    /// stops after 100 steps, so an overly long or looping chain returns false.
    /// </summary>
    public bool IsParent(OS_Filesystem.FileInfo targetParent, OS_Filesystem.FileInfo targetChild)
    {
        bool found = false;
        int steps = 0;

        if (targetChild.parent == null)
        {
            return false;
        }

        //Walk up the tree!!!
        OS_Filesystem.FileInfo currentParent = targetChild.parent;
        while(!found && steps < 100)
        {
            steps++;
            if (targetParent == currentParent)
            {
                return true;
            }
            if (currentParent.parent == null)
            {
                return false;
            }
            currentParent = currentParent.parent;
        }


        return false;


    }

   
}
