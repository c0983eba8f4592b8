/*
 * Keeps a static registry that maps each locatorID to a group of placed markers, so other code can
 * look markers up by ID and take the first, the nearest or the several nearest. Markers join and
 * leave with their lifecycle. By default each registers once, at Start or an earlier Initialize
 * call, and leaves on destroy; with removeOnDisable it follows every enable and disable instead.
 * Each marker can also carry an event to run and the level it belongs to.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using Pathfinding;
using Drawing;

public class UT_Locator : MonoBehaviourGizmos
{
    public string locatorID;
    /// <summary>
    /// False registers once and unregisters on destroy; true registers on enable and unregisters on
    /// disable.
    /// </summary>
    public bool removeOnDisable = false;
    [SerializeField]
    private M_Level parentLevel;
    public UnityEvent locatorEvent;
    public class LocatorGroup
    {
        public string id;
        /// <summary>
        /// The list keeps insertion order for GetFirstLocator, while the set gives AddLocator a
        /// constant-time duplicate check.
        /// </summary>
        private List<UT_Locator> locators;
        private HashSet<UT_Locator> locatorHash;

        public void AddLocator(UT_Locator locator)
        {
            // Both collections are created on the first add.
            if (locatorHash == null)
            {
                locatorHash = new HashSet<UT_Locator>();
                locators = new List<UT_Locator>();
            }
            if (locatorHash.Contains(locator))
                return;

            locators.Add(locator);
            locatorHash.Add(locator);
            // Remove destroyed objects
            locators.RemoveAll(item => item == null);
        }

        public void RemoveLocator(UT_Locator locator)
        {
            if (!locatorHash.Contains(locator))
                return;

            locatorHash.Remove(locator);
            locators.Remove(locator);
        }

        public List<UT_Locator> GetClosestLocators(Vector3 pos, int count, bool onlyActive = true)
        {
            if (locators == null || locators.Count == 0 || count <= 0)
                return new List<UT_Locator>();
            // Sorts the filtered locators by squared distance, which gives the same order as true
            // distance without a square root, and returns up to count of them: with three matches
            // and count 5, all three come back.
            return locators
                .Where(l => l != null && (!onlyActive || l.gameObject.activeInHierarchy))
                .OrderBy(l => (l.transform.position - pos).sqrMagnitude)
                .Take(count)
                .ToList();
        }


        /// <summary>
        /// A single linear scan, returning null when every locator is filtered out.
        /// </summary>
        public UT_Locator GetLocatorClosestToPosition(Vector3 pos, bool onlyActive = true)
        {
            if (locators == null || locators.Count == 0)
                return null;
            UT_Locator closestLocator = null;
            float minDistance = float.MaxValue;
            foreach (UT_Locator locator in locators)
            {
                if (locator == null)
                    continue;

                if (onlyActive && !locator.gameObject.activeInHierarchy)
                    continue;

                float dist = (locator.transform.position - pos).sqrMagnitude;
                if (dist < minDistance)
                {
                    minDistance = dist;
                    closestLocator = locator;
                }
            }

            return closestLocator;
        }
        public UT_Locator GetFirstLocator()
        {
            if (locators == null || locators.Count == 0)
                return null;
            return locators[0];
        }
    }
    /// <summary>
    /// Static, so it is shared by every locator and kept across scene loads; the first registration
    /// creates it.
    /// </summary>
    public static Dictionary<string, LocatorGroup> locators;

    private bool initialized;
    private void Start()
    {
        Initialize();
    }
    public void Initialize()
    {
        if (removeOnDisable)
            return;
        // The flag stops a second registration when both other code and Start call Initialize.
        if (!initialized)
        {
            initialized = true;
            AddToLocators();
        }
    }
    private void OnEnable()
    {
        if (removeOnDisable)
        {
            // Re-enabling adds the marker again; the group ignores it if it is still present.
            AddToLocators();
        }
    }
    private void OnDisable()
    {
        if (removeOnDisable)
        {
            RemoveFromLocators();
        }
    }
    private void OnDestroy()
    {
        if (!removeOnDisable)
            RemoveFromLocators();
    }
    private void AddToLocators()
    {
        if (locators == null)
        {
            locators = new Dictionary<string, LocatorGroup>();
        }
        if (locators.ContainsKey(locatorID))
        {
            locators[locatorID].AddLocator(this);
        }
        else
        {
            LocatorGroup group = new LocatorGroup();
            group.id = locatorID;
            group.AddLocator(this);

            locators.Add(locatorID, group);
        }
    }
    private void RemoveFromLocators()
    {
        if (locators == null)
            return;
        if (locators.ContainsKey(locatorID))
        {
            locators[locatorID].RemoveLocator(this);
        }
    }
    public void RunEvent()
    {
        locatorEvent.Invoke();
    }
    public static UT_Locator GetLocator(string id)
    {
        // Unlike GetLocatorGroup, this indexes directly, so an unknown ID or an empty registry
        // throws instead of returning null.
        return locators[id].GetFirstLocator();
    }
    public static LocatorGroup GetLocatorGroup(string id)
    {
        if (locators != null && locators.ContainsKey(id))
        {
            return locators[id];
        }
        return null;
    }
    public override void DrawGizmos()
    {
        if (GizmoContext.InSelection(this))
        {
            Draw.Label2D(transform.position + Vector3.up, name + " : " + locatorID, 12, LabelAlignment.Center);
        }
    }
    void OnDrawGizmos()
    {
        // Picks an editor icon by ID, with a crosshair for any other ID.
        if (locatorID == "creature-fly-spawn")
        {
            Gizmos.DrawIcon(transform.position, "gizmo-mosquito", true, Color.yellow);
        }
        else if (locatorID == "creature-spawn")
        {
            Gizmos.DrawIcon(transform.position, "gizmo-bug", true, Color.yellow);
        }
        else if (locatorID == "object-spawn")
        {
            Gizmos.DrawIcon(transform.position, "gizmo-radio", true, Color.yellow);
        }
        else
        {
            Gizmos.DrawIcon(transform.position, "gizmo-crosshair", true, Color.yellow);
        }
    }

    public void SetParentLevel(M_Level p)
    {
        parentLevel = p;
    }

    public M_Level GetParentLevel()
    {
        return parentLevel;
    }
}
