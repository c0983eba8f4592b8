/*
 * Instantiates a randomly chosen branch asset and asks WorldLoader to generate it from
 * currentLevel at startTransform. When switchToBranchAfterGenerating is set, it then moves the
 * player into that branch. Generate does nothing when no WorldLoader instance exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UT_BranchGenerator : MonoBehaviour
{
    public List<M_GenerationBranch> branch;
    public bool switchToBranchAfterGenerating = true;
    
    public M_Level currentLevel;
    public Transform startTransform;

    private M_GenerationBranch selectedBranch;

    public void Generate()
    {
        if (WorldLoader.instance == null)
        {
            return;
        }
        selectedBranch = Instantiate(branch[UnityEngine.Random.Range(0, branch.Count)]);
        // Offsets the copy's id by the frame count, so copies of the same asset made on different
        // frames get different ids.
        selectedBranch.id += Time.frameCount;
        WorldLoader.instance.GenerateBranchFromLevel(currentLevel, startTransform, selectedBranch, selectedBranch);
        if (switchToBranchAfterGenerating)
        {
            MovePlayerIntoBranch();
        }
    }

    public void MovePlayerIntoBranch()
    {
        // Reads selectedBranch, so a Generate call must come first.
        WorldLoader.instance.ChangeBranch(selectedBranch.id);
    }
}
