/*
 * A window showing a folder's icons inside contents, keeping subFiles, the list of records it
 * holds, in step with the owning icon's record. AddFile and RemoveFile edit subFiles and then
 * assign that same list to file.fileInfo.children, so the record and the window share one list.
 * CloseApp closes the owning icon, then hides the window if any child icon is still open, or
 * otherwise asks the manager to close it. NewFolder builds a folder record and hands it to the
 * filesystem to create its icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OS_Folder : OS_Window
{
    public GameObject contents;
    public GridLayoutGroup gridSorter;

    public List<OS_Filesystem.FileInfo> subFiles = new List<OS_Filesystem.FileInfo>();
    public string location = "Desktop/";

    public bool locked;
    public void CreateFiles(List<OS_Filesystem.FileInfo> files)
    {
        os.GetFilesystem().CreateFiles(files, this);
    }


    /// <summary>
    /// Repeated adds are ignored, so calling this on every drag frame does not duplicate entries.
    /// </summary>
    public void AddFile(OS_Filesystem.FileInfo newFile)
    {
        if (!subFiles.Contains(newFile))
        {
            subFiles.Add(newFile);
        }
        if (file != null)
        {
            file.fileInfo.children = subFiles;
        }
    }


    public void RemoveFile(OS_Filesystem.FileInfo newFile)
    {
        if (subFiles.Contains(newFile))
        {
            subFiles.Remove(newFile);
        }
        if (file != null)
        {
            file.fileInfo.children = subFiles;
        }
    }


    public override void CloseApp()
    {
        OS_Manager.soundPlayer.PlaySound("os:folder-close");
        closeEvent.Invoke();
        file.CloseFile();

        bool canClose = true;
        
        // Reads each child's fileObject, so every record in subFiles needs an icon.
        if (subFiles.Count > 0)
        {
            foreach (OS_Filesystem.FileInfo sub in subFiles)
            {
                if (sub.fileObject.open)
                {
                    canClose = false;
                    break;
                }

            }

        }
        

        // Hiding keeps the window object, which OpenFile later reactivates through targetWindow.
        if (!canClose)
        {
            gameObject.SetActive(false);
            return;
        }


        
            os.CloseAppWindow(this, id);

        
            
    }



    /// <summary>
    /// Orders icon objects by name (the record name plus "_File"). The grid layout is then enabled
    /// for one frame to place them and disabled again, so it does not keep overriding positions.
    /// </summary>
    public void SortFiles()
    {
        List<Transform> childrenList = new List<Transform>();
        foreach(Transform child in contents.transform)
        {
            childrenList.Add(child);
        }
        childrenList.Sort(delegate (Transform a, Transform b)
         {
             return a.name.CompareTo(b.name);
         }
            );
        for(int i = 0; i < childrenList.Count; i++)
        {
            childrenList[i].SetSiblingIndex(i);
        }

        if (gridSorter != null)
        {
            StartCoroutine(Sorter());
        }
        
    }
    IEnumerator Sorter()
    {
        gridSorter.enabled = true;
        yield return null;
        gridSorter.enabled = false;
    }

    public void NewFolder()
    {
        // Uses the real mouse position with the world-position flag on, so the icon appears under
        // the pointer.
        NewFolder(OS_Manager.mouseRealPosition,"New Folder");
        
    }
    public OS_File NewFolder(Vector2 pos, string folderName = "New Folder", OS_Filesystem.IconType icon = null, bool createAtWorldPosition = true)
    {
       
            OS_Filesystem.FileInfo folder = new OS_Filesystem.FileInfo();
        folder.type = OS_Filesystem.FileInfo.fileType.folder;

        folder.name = folderName;
        folder.location = location;
        folder.useCustomFiletype = false;

        if (icon != null)
        {
            folder.icon = icon.icon;
            folder.openIcon = icon.openIcon;
        }
        if (os == null)
        {
            os = OS_Manager.activeComputer;
        }

        if (folder.targetWindow != null)
        {
            folder.targetWindow.Initialize(os);
        }
        RectTransform gridRect = contents.GetComponent<RectTransform>();
        folder.position = pos;
        // With this flag set, OS_File.Initialize keeps the instantiated position and writes it
        // back into the record.
        folder.useWorldPosition = createAtWorldPosition;

        


        return os.GetFilesystem().CreateFile(folder, this);
        
    }

    /// <summary>
    /// Assumes at least one record; an empty subFiles list throws.
    /// </summary>
    public override void SelectFirst()
    {
       if(subFiles[0].fileObject.interactable)
        {
            subFiles[0].fileObject.Select();
        }
    }

}
