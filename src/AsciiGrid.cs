using System.Text;
using UnityEngine;
using TMPro;

/// <summary>
/// Keeps a height by width char buffer indexed grid[y, x], and writes it into one TextMeshPro
/// string after every edit.
/// </summary>
public class AsciiGrid : MonoBehaviour
{
    [Header("Grid Dimensions")]
    public int width = 40;
    public int height = 20;

    [Header("TextMeshPro Settings")]
    public TextMeshProUGUI asciiText;
    public float fontSize = 16f;
    public float lineSpacing = 1f;
    public float characterSpacing;

    // Internal buffer of characters
    private char[,] grid;

    private void Awake()
    {
        // Ensure width/height are sensible
        width = Mathf.Max(1, width);
        height = Mathf.Max(1, height);

        // Allocate grid buffer
        grid = new char[height, width];
        // Clear with spaces
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                grid[y, x] = ' ';
            }
        }

        // Configure TMP component (if assigned from unity inspector)
        if (asciiText != null)
        {
            // With wrapping off, rows break only at the newlines added in RebuildText.
            asciiText.enableWordWrapping = false;
            asciiText.fontSize = fontSize;
            asciiText.lineSpacing = lineSpacing;
            asciiText.characterSpacing = characterSpacing;
        }

        // Shows the blank grid before any edit is made.
        RebuildText();
    }

    /// <summary>
    /// Changes a single character at (x, y) to the given character.
    /// y = 0 is the top row; y = height - 1 is the bottom row.
    /// </summary>
    public void SetChar(int x, int y, char c)
    {
        // Check bounds (if outside of grid...don't do it)
        if (x < 0 || x >= width || y < 0 || y >= height)
        {
            // Off-grid coordinates are ignored without an exception.
            return;
        }
        
        grid[y, x] = c;

        // Rebuild text after modification
        RebuildText();
    }

    /// <summary>
    /// Draws a string horizontally starting at (startX, startY).
    /// Clipped if it goes off-grid.
    /// </summary>
    public void AddString(int startX, int startY, string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        int x = startX;
        int y = startY;

        // There is no wrapping - we just clip
        for (int i = 0; i < text.Length; i++)
        {
            // Writing stops at the first off-grid cell. A negative startX therefore writes nothing
            // at all, rather than dropping the left part of the text.
            if (x < 0 || x >= width || y < 0 || y >= height)
            {
                break;
            }
            grid[y, x] = text[i];
            x++;
        }

        // Rebuild text after modification
        RebuildText();
    }


    /// <summary>
    /// Fills a rectangular region [x1, x2] in X and [y1, y2] in Y with the char c.
    /// y = 0 is top row; y = height -1 is bottom row.
    /// </summary>
    public void FillRect(int x1, int y1, int x2, int y2, char c)
    {
        // Corners may come in any order: x1 5 and x2 2 fill columns 2 to 5.
        int minX = Mathf.Min(x1, x2);
        int maxX = Mathf.Max(x1, x2);
        int minY = Mathf.Min(y1, y2);
        int maxY = Mathf.Max(y1, y2);

        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                // Bounds check
                if (x >= 0 && x < width && y >= 0 && y < height)
                {
                    grid[y, x] = c;
                }
            }
        }

        // Rebuild text after modification
        RebuildText();
    }

    private void RebuildText()
    {
        if (asciiText == null)
        {
            return;
        }
        
        // Build a single string from the grid buffer
        StringBuilder sb = new StringBuilder(height * (width + 1));
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                sb.Append(grid[y, x]);
            }

            // Add a newline at the end of each row
            // except after the final row.
            if (y < height - 1)
            {
                sb.AppendLine();
            }
        }
        // Assign to TMP
        asciiText.text = sb.ToString();
    }
}
