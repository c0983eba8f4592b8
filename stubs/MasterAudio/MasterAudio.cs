// Stand-in for Dark Tonic's MasterAudio (DarkTonic.MasterAudio): src only imports the namespace (MasterAudio can't be had here).
namespace DarkTonic.MasterAudio
{
    internal static class NamespaceMarker
    {
    }
}
