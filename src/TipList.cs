using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Tip List", menuName = "White Knuckle/Other/Tip List")]
public class TipList : ScriptableObject
{
	/// <summary>
	/// A list of 'tips', i.e. random strings that can be printed out.
	/// </summary>
	
	public List<string> tips;

    public string GetTip()
    {
        // Integer Random.Range excludes the max, so any index can be picked; an empty list throws.
        return tips[UnityEngine.Random.Range(0, tips.Count)];
    }
}
