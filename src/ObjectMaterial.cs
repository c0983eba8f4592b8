/*
 * Tags an object with a surface material from a fixed enum, which other code reads through
 * GetMaterialType.
 */
using UnityEngine;

public class ObjectMaterial : MonoBehaviour
{
    public enum MaterialType
    {
        standard,
        metal,
        vent,
        carpet,
        water,
        sludge,
        acid,
        wood,
        flesh,
        dirt,
        ice
    }
    
    public MaterialType type;

    public MaterialType GetMaterialType()
    {
        return type;
    }
}
