/// <summary>
/// Home of the game's global enums, imported with using static; it holds none yet.
/// </summary>
public static class EN_GlobalEnums
{
}
