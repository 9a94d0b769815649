// Stand-in for the VTFW.Utils namespace: the scripts import it and use none of its types.
namespace VTFW.Utils
{
    internal static class Utils
    {
    }
}
