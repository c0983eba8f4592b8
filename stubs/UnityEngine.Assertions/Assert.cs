// Stand-in for Unity's UnityEngine.Assertions namespaces (the Unity engine can't be had here); src imports them without calling into them.
namespace UnityEngine.Assertions
{
    internal static class AssertionsNamespace { }
}

namespace UnityEngine.Assertions.Must
{
    internal static class MustNamespace { }
}
