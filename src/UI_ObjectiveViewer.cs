/*
 * Displays objectives as instantiated text objects under objectiveParent, keyed by id in a static
 * dictionary. Static methods reach the single instance set in Awake and do nothing without one.
 * Awake also resets the dictionary and hides the viewer until an objective is created or updated.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class UI_ObjectiveViewer : MonoBehaviour
{
    public class Objective
    {
        public string id;
        public string title;
        public string desc;
        public GameObject assetObject;
        public void SpawnAssetObject()
        {
            assetObject = Instantiate(UI_ObjectiveViewer.instance.objectiveAsset, UI_ObjectiveViewer.instance.objectiveParent);
            assetObject.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1);
        }
        public void PunchAssetObject()
        {
            // Completing the running tween first keeps repeated punches from starting on a scale
            // left mid-punch.
            assetObject.transform.DOComplete();
            assetObject.transform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 10, 1);
        }
    }

    private static Dictionary<string, Objective> objectiveDict;
    public Transform objectiveParent;
    public GameObject objectiveAsset;
    private static UI_ObjectiveViewer instance;

    public AudioClip objectiveEarnSound;
    public TMP_Text objectiveViewerTitle;

    private void Awake()
    {
        instance = this;
        objectiveDict = new Dictionary<string, Objective>();

        instance.gameObject.SetActive(false);
    }

    public void ShowViewer()
    {
        gameObject.SetActive(true);
    }
    public void HideViewer()
    {
        gameObject.SetActive(false);
    }

    public static void CreateOrUpdateObjective(string id, string title, string desc, bool punch = false)
    {
        if(instance == null)
        {
            return;
        }

        // A new id creates its entry and text object; an existing id only gets new text, so the
        // stored title and desc keep their first values.
        if (!objectiveDict.ContainsKey(id))
        {
            Objective newObj = new Objective();
            newObj.id = id;
            newObj.title = title;
            newObj.desc = desc;
            
            newObj.assetObject = Instantiate(instance.objectiveAsset, instance.objectiveParent);
            objectiveDict.Add(id, newObj);
        }

        string titleAdd = title + "\n";
        // The title goes on the first line and the description below it.
        objectiveDict[id].assetObject.GetComponent<TMP_Text>().text = titleAdd + desc;

        instance.ShowViewer();

        if (punch)
        {
            objectiveDict[id].PunchAssetObject();
        }
        // The viewer takes the parent's sizeDelta as it stands at this moment.
        instance.GetComponent<RectTransform>().sizeDelta = instance.objectiveParent.GetComponent<RectTransform>().sizeDelta;
    }

    public static void RemoveObjective(string id)
    {
        if (instance == null)
        {
            return;
        }

        // Unknown ids are ignored.
        if (objectiveDict.ContainsKey(id))
        {
            Destroy(objectiveDict[id].assetObject);
            objectiveDict.Remove(id);
        }
    }

    public static void PlayEarnSound()
    {
        if(instance == null)
        {
            return;
        }
        AudioManager.PlayUISound(instance.objectiveEarnSound);
    }

    public static void SetTitle(string s)
    {
        Debug.Log("Setting Title: " + s + " :: " + instance?.ToString());
        if(instance == null)
        {
            return;
        }
        instance.objectiveViewerTitle.text = s;
    }
}
