// Stand-in for WFowler1.BSP (BSP map tools): src only imports the namespace (the library can't be had here).
namespace WFowler1.BSP
{
    internal static class NamespaceMarker
    {
    }
}
