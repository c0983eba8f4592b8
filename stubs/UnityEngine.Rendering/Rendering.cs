// Stand-in for Unity's UnityEngine.Rendering (the Unity engine can't be had here). Commands are accepted and dropped.
namespace UnityEngine.Rendering
{
    public partial struct RenderTargetIdentifier
    {
    }

    public partial class CommandBuffer
    {
    }
}
