// Stand-in for More Effective Coroutines (MEC): src only imports the namespace (MEC can't be had here).
namespace MEC
{
    internal static class NamespaceMarker
    {
    }
}
