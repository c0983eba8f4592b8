using System.Collections.Generic;

/// <summary>
/// Anything WorldLoader can generate levels from: a gamemode or a generation branch.
/// </summary>
public interface WorldGenerator
{
    public List<M_Level> GetGenerationList(M_Region lastRegion = null, M_Region regionToGenerate = null, M_Subregion startAfterSubregion = null);
}
