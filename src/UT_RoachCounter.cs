using UnityEngine;

/// <summary>
/// Rolls dial transforms to show CL_GameManager.roaches. counters[0] is the ones digit.
/// </summary>
public class UT_RoachCounter : MonoBehaviour
{
    public Transform[] counters;
    private int lastRoaches;
    private int[] digits;

    // Update is called once per frame
    private void Update()
    {
        RollCounters();
    }

    private void RollCounters()
    {
        // If roaches change
        if (lastRoaches != CL_GameManager.roaches)
        {
            digits = GetDigits(CL_GameManager.roaches);
            lastRoaches = CL_GameManager.roaches;
        }

        if (digits == null)
        {
            // Until the count first changes, three zeros show 0. A count of 0 gives an empty
            // array, and every dial falls back to 0.
            digits = new int[3];
        }

        // Roll Digits
        for (int i = 0; i < counters.Length; i++)
        {
            Transform c = counters[i];
            int deg = 0;

            if (digits.Length > i)
            {
                // 36 degrees per digit, so ten digits make a full turn. For example, 7 turns to
                // -252 degrees about X.
                deg = digits[i] * -36;
            }
            

            c.localRotation = Quaternion.Lerp(c.localRotation, Quaternion.Euler(deg, 0, 0), Time.deltaTime * 8f);
        }
    }

    // Function to extract digits from a number
    public static int[] GetDigits(int number)
    {
        System.Collections.Generic.List<int> digitsList = new System.Collections.Generic.List<int>();

        // Zero or a negative number gives an empty array. For example, 123 gives [3, 2, 1].
        while (number > 0)
        {
            int digit = number % 10; // Get the remainder (last digit)
            digitsList.Add(digit);
            number /= 10; // Remove the last digit
        }

        return digitsList.ToArray(); // Return the digits in reverse order
    }
}
