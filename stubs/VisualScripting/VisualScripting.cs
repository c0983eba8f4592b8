// Stand-in for Unity Visual Scripting (Unity.VisualScripting): the names src uses (the package can't be had here).
using System;

namespace Unity.VisualScripting
{
    // Yielded from a coroutine it waits one frame, as any object the coroutine runner doesn't know does.
    public partial class WaitForNextFrameUnit
    {
    }

    public partial class DoNotSerializeAttribute : Attribute
    {
    }
}

namespace Unity.VisualScripting.FullSerializer
{
    internal static class NamespaceMarker
    {
    }
}
