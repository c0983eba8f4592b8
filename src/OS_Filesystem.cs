/*
 * Holds the simulated filesystem's setup and lookup tables. Initialize builds a root "Desktop"
 * folder record whose children come from the world interface's desktop data, gives it a hidden
 * icon bound to the desktop window, and creates icons for each child. The CreateFiles and
 * CreateFile methods instantiate filePrefab under a folder's contents and initialize it. GetIcon
 * and GetDefaultFiletype resolve names against the inspector lists. The nested FileInfo record,
 * which icons and windows both point at, forms a tree through children and parent.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Unity.VisualScripting;

public class OS_Filesystem : MonoBehaviour
{
    OS_Manager os;
    

    public OS_Folder desktop;
    public List<OS_Filesystem.FileInfo> desktopFiles;


    public List<OS_Filesystem.FileInfo> fileSystem;


    public List<OS_Filesystem.IconType> icons = new List<IconType>();
    public List<OS_Filesystem.FileInfoDefault> defaultFiletypes = new List<FileInfoDefault>();

    public OS_File filePrefab;

    public Sprite folderDefaultIcon;
    public Sprite folderOpenDefaultIcon;

    public OS_Folder folderApp;
    void OnEnable()
    {
       
    }

    void OnDisable()
    {
    }

    public void Initialize(OS_Manager o)
    {
        os = o;
        fileSystem = new List<OS_Filesystem.FileInfo>();
        FileInfo info = new FileInfo();
        info.name = "Desktop";
        info.location = "";
        info.type = OS_Filesystem.FileInfo.fileType.folder;
        info.open = true;
        info.targetWindow = desktop;
        List<FileInfo> infoDesktopData = Instantiate(o.worldInterface.desktopData).GetFiles();
        info.children = infoDesktopData;
        // The desktop window gets its own icon so folder code that reads file.fileInfo works for
        // the root. It is assigned before Initialize, which therefore sees a folder with an icon,
        // and it is hidden right after.
        desktop.file = Instantiate(filePrefab, desktop.transform.position, Quaternion.identity, desktop.transform.parent);
        desktop.file.Initialize(info, desktop,os);
        desktop.file.gameObject.SetActive(false);
        fileSystem.Add(info);
        CreateFiles(infoDesktopData, desktop);
    }

    void Update()
    {

    }

    /// <summary>
    /// A null list is treated as empty. Each record gets an icon at its stored position and is
    /// registered in the folder's subFiles.
    /// </summary>
    public void CreateFiles(List<OS_Filesystem.FileInfo> fileList, OS_Folder folder)
    {
        
        if (fileList == null) { fileList = new List<FileInfo>(); }
        foreach(FileInfo file in fileList)
        {
            OS_File c = Instantiate(filePrefab, file.position, Quaternion.identity, folder.contents.transform);
            c.Initialize(file, folder, os);
            folder.AddFile(file);
            
        }

        
    }

    /// <summary>
    /// Creates and initializes a single icon but does not add the record to the folder's subFiles.
    /// </summary>
    public OS_File CreateFiles(OS_Filesystem.FileInfo file, OS_Folder folder)
    {

        OS_File c = Instantiate(filePrefab, file.position, Quaternion.identity, folder.contents.transform);
        c.Initialize(file, folder, os);
        return c;

    }

    /// <summary>
    /// Folder records get the "folder" icons when none are set, falling back to the first icon
    /// entry, and always get the folderApp window. Parenting with worldPositionStays true keeps the
    /// Instantiate position in world space.
    /// </summary>
    public OS_File CreateFile(OS_Filesystem.FileInfo file,  OS_Folder folder)
    {

        if (file.type == FileInfo.fileType.folder)
        {
            if (file.icon == null)
            {
                file.icon = GetIcon("folder").icon;
                file.openIcon = GetIcon("folder").openIcon;
            }
            file.windowAsset = folderApp;
        }

        OS_File newFile = Instantiate(filePrefab, file.position, Quaternion.identity);
         
       
        newFile.transform.SetParent(folder.contents.transform,true);
        newFile.Initialize(file, folder, os);
        folder.AddFile(file);
        return newFile;
    }

    public void CreateFolder(string name, OS_Folder location, Sprite icon = null)
    {


    }

    /// <summary>
    /// Returns the first entry with a matching name, otherwise icons[0]; an empty list throws.
    /// </summary>
    public OS_Filesystem.IconType GetIcon(string name)
    {
        foreach(IconType i in icons)
        {
            if(i.name == name)
            {
                return i;
            }
        }
        return icons[0];
    }

    /// <summary>
    /// Same matching as GetIcon: first name match, otherwise the first entry's record; an empty
    /// list throws.
    /// </summary>
    public OS_Filesystem.FileInfo GetDefaultFiletype(string name)
    {

        foreach(FileInfoDefault i in defaultFiletypes)
        {
            if(i.name == name)
            {
                return i.info;
            }
        }
        return defaultFiletypes[0].info;
    }
    //Underlying System of the Operating System

    //All files
    [Serializable]
    public class FileInfo
    {
        
        public string name;
        
        public enum fileType
        {
            program, folder, data, alias, image, audio, text
        }
        public fileType type;
        public string data;
        public TextAsset textAssetData;
        public Sprite imageAssetData;

        public bool openOnInitialize;
        internal bool hasInitialized;
        [HideInInspector]
        public string location = "Desktop/";


        public List<FileInfo> children;

        [DoNotSerialize]
        public FileInfo parent;

        public Sprite icon;
        public Sprite openIcon;
        [HideInInspector]
        public OS_File fileObject;
        public Vector2 position;
        [HideInInspector]
        public OS_Window targetWindow;

        public bool useCustomFiletype = true;
        public OS_Window windowAsset;
        public bool useWorldPosition;
        [HideInInspector]
        public bool open;

        /// <summary>
        /// An open child has its subtree closed first. It is then removed from this record's
        /// children and its icon object is destroyed; file.fileObject must be set.
        /// </summary>
        internal void DeleteChild(FileInfo file)
        {
            Debug.Log("Deleting Child: " + file.name);
            if (file.open)
            {
                file.fileObject.CloseFileRecursive();
            }
            children.Remove(file);
            Destroy(file.fileObject.gameObject);
          
        }
    }

    [Serializable]
    public class FileInfoDefault
    {
        public string name;
        public FileInfo info;
    }

    [Serializable]
    public class IconType
    {
        public string name;
        public Sprite icon;
        public Sprite openIcon;
    }
}
