// Stand-in for Gameplay Ingredients' GameplayIngredients.Actions: src only imports the namespace (the package can't be had here).
namespace GameplayIngredients.Actions
{
    internal static class NamespaceMarker
    {
    }
}
