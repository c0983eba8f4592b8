/*
 * Turns marker objects into handholds: it walks every descendant of a root, and each one whose
 * name contains 'handhold' is matched to a configured type. A type either spawns its prefab as a
 * child of the marker, or gives the marker the prefab's layer plus reflection-built copies of all
 * the prefab's non-Transform components. Types are looked up by name in a dictionary filled lazily
 * from the serialized list.
 */
using System.Collections.Generic;
using UnityEngine;

public class HandholdManager : MonoBehaviour
{
    [System.Serializable]
    public class HandholdType
    {
        public string name;
        public GameObject prefab;
        public bool spawnPrefab;
    }

    public List<HandholdType> handholdTypes;
    private Dictionary<string, HandholdType> handholdDict = new Dictionary<string, HandholdType>();

    public List<CL_Handhold> handholds;
    void Start()
    {
        // Start resets both collections and processes this object's own hierarchy.
        handholds = new List<CL_Handhold>();
        handholdDict = new Dictionary<string, HandholdType>();
        LoadHandholds(gameObject);
    }

    /// <summary>
    /// Dictionary.Add throws if two types share a name.
    /// </summary>
    public void LoadHandholdTypes()
    {
        foreach (HandholdType handholdType in handholdTypes)
        {
            handholdDict.Add(handholdType.name, handholdType);
        }
    }

    public void LoadHandholds(GameObject g)
    {
        // Types load on first use, so LoadHandholds can be called on other roots too.
        if(handholdDict.Count == 0)
        {
            LoadHandholdTypes();
        }

        // The root itself is not included, only its descendants.
        List<Transform> all = TraverseHierarchy(g.transform);
        List<Transform> toDelete = new List<Transform>();
        foreach (Transform t in all)
        {
            string name = t.name;
            // The name match is case-sensitive.
            if (name.Contains("handhold"))
            {
                // A name like 'handhold:grip.001' selects type 'grip' (the text after the colon,
                // cut at the first dot); a name with no colon uses the first type, so the list
                // needs at least one entry, and a name giving an unknown type is skipped.
                string[] nameSplit = name.Split(':');
                GameObject g2 = t.gameObject;

                HandholdType h = handholdTypes[0];
                if (nameSplit != null && nameSplit.Length > 1)
                {
                    if (!handholdDict.ContainsKey(nameSplit[1].Split('.')[0]))
                    {
                        continue;
                    }
                    h = handholdDict[nameSplit[1].Split('.')[0]];
                }
                GameObject prefab = h.prefab;
                if (h.spawnPrefab)
                {
                    GameObject go = Instantiate(h.prefab, g2.transform.position, g2.transform.rotation, g2.transform);
                    // The spawned copy sits at the marker's pose and is then turned 90 degrees
                    // about its local X axis.
                    go.transform.localRotation *= Quaternion.Euler(90, 0, 0);
                } else
                {
                    g2.layer = prefab.layer;
                    CopyComponents(prefab, g2);
                    toDelete.Add(t);
                }

            }
        }


    }

    /// <summary>
    /// Depth-first pre-order: each child comes before its own descendants.
    /// </summary>
    List<Transform> TraverseHierarchy(Transform root)
    {
        List<Transform> transforms = new List<Transform>();
        foreach (Transform child in root)
        {
            transforms.Add(child);
            transforms.AddRange(TraverseHierarchy(child));
        }

        return transforms;
    }

    /// <summary>
    /// AddComponent creates a component of the same runtime type on the target, then its fields and
    /// properties are copied over from the source.
    /// </summary>
    void CopyComponents(GameObject source, GameObject target)
    {
        Component[] sourceComponents = source.GetComponents<Component>();

        foreach (Component sourceComponent in sourceComponents)
        {
            if (!(sourceComponent is Transform))
            {
                Component targetComponent = target.AddComponent(sourceComponent.GetType());
                CopyFields(sourceComponent, targetComponent);
                CopyProperties(sourceComponent, targetComponent);
            }
        }
    }

    void CopyFields(Component source, Component target)
    {
        // Copies by assignment, so reference-typed fields end up pointing at the same objects as
        // the prefab component's fields.
        System.Reflection.FieldInfo[] fields = source.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        foreach (System.Reflection.FieldInfo field in fields)
        {
            field.SetValue(target, field.GetValue(source));
        }
    }

    void CopyProperties(Component source, Component target)
    {
        System.Reflection.PropertyInfo[] properties = source.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        foreach (System.Reflection.PropertyInfo property in properties)
        {
            // Only readable, writable, non-indexed properties are copied, and each copy runs the
            // property's setter on the target.
            if (property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0)
            {
                property.SetValue(target, property.GetValue(source, null), null);
            }
        }
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
