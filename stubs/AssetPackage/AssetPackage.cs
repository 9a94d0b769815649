// Stand-in for the AssetPackage namespace: the scripts import it and use none of its types.
namespace AssetPackage
{
    internal static class AssetPackage
    {
    }
}
