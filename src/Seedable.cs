interface Seedable
{
    void SetSeed(int seed);

    /// <summary>
    /// Implementers that do not override this report seed 0.
    /// </summary>
    int GetCurrentSeed()
    {
        return 0; // Return a default value, such as 0, if the method is not overridden
    }
}
