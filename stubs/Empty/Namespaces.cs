// Stand-in for the namespaces Arachnid and QuaraTia.SongMachine, which src/CL_GameManager.cs imports but never uses (no source of them exists).
namespace Arachnid
{
    internal static class NamespaceMarker
    {
    }
}

namespace QuaraTia.SongMachine
{
    internal static class NamespaceMarker
    {
    }
}
