using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

/// <summary>
/// Buckets locators into cubes of cellSize, so nearest lookups only read nearby cells. Only
/// batchPerFrame locators are re-bucketed per frame, so a moving locator's cell can lag by several
/// frames.
/// </summary>
public class LocatorManager : MonoBehaviour
{
    internal List<UT_Locator> locators = new();

    [Header("Tuning")]
    [SerializeField] float cellSize = 10f;     // choose ~your typical neighbor radius / 2
    [SerializeField] int batchPerFrame = 50;   // locators updated per frame
    [SerializeField] int maxShells = 3;        // how many cell shells to search around the center

    readonly Dictionary<Vector3Int, List<UT_Locator>> _grid = new();
    /// <summary>
    /// Remembers each locator's current bucket, so a move can take it out of the old cell.
    /// </summary>
    readonly Dictionary<UT_Locator, Vector3Int> _locToCell = new();
    /// <summary>
    /// Round-robin position in locators, kept across frames.
    /// </summary>
    int _indexCursor;

    public static LocatorManager instance;

    void Awake()
    {
        instance = this;
    }


    void OnEnable() => StartCoroutine(GridUpdateLoop());

    /// <summary>
    /// Fewer than count results in the scanned cells, or results that nearer unscanned cells could
    /// still beat, fall back to a full scan. Locators not yet
    /// bucketed are found only by that fallback.
    /// </summary>
    public List<UT_Locator> GetClosestLocatorsFast(Vector3 pos, int count, bool onlyActive = true)
    {
        if (count <= 0)
            return new();

        // We don't need to know the final count up-front
        var result = new List<UT_Locator>(count);

        var center = WorldToCell(pos);

        // 1) Expand by Chebyshev shells until the count closest are known
        bool settled = false;
        for (int r = 0; r <= maxShells && !settled; r++)
        {
            foreach (var cell in Shell(center, r))
            {
                if (!_grid.TryGetValue(cell, out var bucket)) continue;

                foreach (var l in bucket)
                {
                    if (l == null) continue;

                    if (onlyActive && !l.gameObject.activeInHierarchy)
                        continue;

                    result.Add(l);
                }
            }

            // Every locator outside shells 0..r is more than r * cellSize away from pos.
            if (result.Count >= count)
            {
                float kth = result.Select(l => (l.transform.position - pos).sqrMagnitude).OrderBy(v => v).ElementAt(count - 1);
                settled = kth <= (r * cellSize) * (r * cellSize);
            }
        }

        // 2) Fallback: if not enough found or not settled, do an LINQ full scan (sorted by distance, then cap to count)
        if (!settled)
        {
            result.AddRange(GetClosestLocatorsFullScan(pos, count, onlyActive));
            // The full scan returns locators already found in the shells, so Distinct drops the
            // duplicates before sorting.
            result = Enumerable.ToList(Enumerable.Take(Enumerable.OrderBy(Enumerable.Distinct(result), l =>
                (l.transform.position - pos).sqrMagnitude), count));
            return result;
        }

        // Squared distance orders the same as distance without the square root.
        result = Enumerable.ToList(Enumerable.Take(Enumerable.OrderBy(result, l =>
                    (l.transform.position - pos).sqrMagnitude), count));
        return result;


    }

    public List<UT_Locator> GetClosestLocatorsFullScan(Vector3 pos, int count, bool onlyActive = true)
    {

        return
            locators
                .Where(l => l != null && (!onlyActive || l.gameObject.activeInHierarchy))
                .OrderBy(l => (l.transform.position - pos).sqrMagnitude)
                .Take(count)
                .ToList();
    }

    IEnumerator GridUpdateLoop()
    {
        while (true)
        {
            int updated = 0;

            while (updated < batchPerFrame && locators.Count > 0)
            {
                // Wrapping here also copes with the list shrinking between frames.
                if (_indexCursor >= locators.Count) _indexCursor = 0;

                var loc = locators[_indexCursor];
                _indexCursor++;
                // Null entries still count toward the batch, so a frame never does more than
                // batchPerFrame steps.
                updated++;

                // Destroyed locators stay in their bucket. Lookups skip them through their own
                // null checks.
                if (loc == null) continue;

                var newCell = WorldToCell(loc.transform.position);

                if (_locToCell.TryGetValue(loc, out var oldCell))
                {
                    // An unchanged cell leaves the bucket lists untouched.
                    if (newCell == oldCell) continue;
                    RemoveFromCell(oldCell, loc);
                }

                AddToCell(newCell, loc);
                _locToCell[loc] = newCell;
            }

            yield return null; // once per frame
        }
    }

    /// <summary>
    /// Floor keeps negative coordinates in their own cell. With cellSize 10, x = -0.5 maps to cell
    /// -1 and x = 9.9 to cell 0; truncation would put both in 0.
    /// </summary>
    Vector3Int WorldToCell(Vector3 p) =>
        new(Mathf.FloorToInt(p.x / cellSize),
                      Mathf.FloorToInt(p.y / cellSize),
                      Mathf.FloorToInt(p.z / cellSize));

    void AddToCell(Vector3Int cell, UT_Locator loc)
    {
        if (!_grid.TryGetValue(cell, out var list))
            _grid[cell] = list = new List<UT_Locator>(4);
        list.Add(loc);
    }

    void RemoveFromCell(Vector3Int cell, UT_Locator loc)
    {
        if (_grid.TryGetValue(cell, out var list))
        {
            list.Remove(loc);
            // Empty buckets are removed, so _grid only holds occupied cells.
            if (list.Count == 0) _grid.Remove(cell);
        }
    }

    // Yield all integer offsets at Chebyshev distance r (r=0 yields center)
    static IEnumerable<Vector3Int> Shell(Vector3Int center, int r)
    {
        if (r == 0) { yield return center; yield break; }

        // Shell r has (2r+1)^3 - (2r-1)^3 cells: 26 for r=1, 98 for r=2.
        for (int x = -r; x <= r; x++)
            for (int y = -r; y <= r; y++)
                for (int z = -r; z <= r; z++)
                    if (Mathf.Abs(x) == r || Mathf.Abs(y) == r || Mathf.Abs(z) == r)
                        yield return center + new Vector3Int(x, y, z);
    }
}
