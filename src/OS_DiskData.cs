/*
 * Asset describing a disk's name and files. A standard disk returns its own file list or, with
 * useRandomSelector, one selector's list that is picked at random on first use and then kept. A
 * diskDataList disk instead copies one of randomDisks at random, caches the copy in chosenDisk and
 * forwards name and file requests to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Disk Data File", menuName = "White Knuckle/OS/Disk Data")]
public class OS_DiskData : ScriptableObject
{
    public string diskName;
    public string id;

    public DiskDataType type;

    public enum DiskDataType
    {
        standard,
        diskDataList
    }

    public List<OS_DiskData> randomDisks;

    public List<OS_Filesystem.FileInfo> files;

    public bool useRandomSelector;
    public List<DiskDataSelector> diskDataSelectors;

    private bool hasInitialized;

    [Serializable]
    public class DiskDataSelector
    {
        public string name;
        public List<OS_Filesystem.FileInfo> files;
    }

    private OS_DiskData chosenDisk;

    public void Initialize()
    {
        hasInitialized = true;
        // Random.Range with integers excludes the upper bound, so the index runs from 0 to
        // Count-1.
        selectedDisk = UnityEngine.Random.Range(0, diskDataSelectors.Count);
    }

    public List<OS_Filesystem.FileInfo> GetFiles()
    {
        if (type == DiskDataType.diskDataList)
        {
            if (chosenDisk == null)
            {
                // Instantiate makes a copy of the picked asset, so the selector roll is stored on
                // the copy rather than on the shared asset.
                chosenDisk = Instantiate(
                    randomDisks[UnityEngine.Random.Range(0, randomDisks.Count)]
                );
                // The copy rolls its selector once, so later calls return the same files.
                chosenDisk.Initialize();
            }
            return chosenDisk.GetFiles();
        }

        if (!useRandomSelector)
        {
            return files;
        }
        else
        {
            // -1 marks a selector that has not been rolled yet, so the roll happens once per asset
            // instance.
            if (selectedDisk == -1)
            {
                Initialize();
            }
            return diskDataSelectors[selectedDisk].files;
        }
    }

    internal string GetDiskName()
    {
        if (type == DiskDataType.diskDataList)
        {
            if (chosenDisk == null)
            {
                chosenDisk = Instantiate(randomDisks[UnityEngine.Random.Range(0, randomDisks.Count)]);
            }
            return chosenDisk.GetDiskName();
        }

        return diskName;
    }

    int selectedDisk = -1;
}
