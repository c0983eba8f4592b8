/// <summary>
/// A UI object that stands for one gamemode, looked up with GetComponent.
/// </summary>
public interface GamemodeHolder
{
    public M_Gamemode GetGamemode();
}
