// Stand-in for the XNA Game Studio 3.1 framework: the networking namespace, which one file of
// the game imports and none uses.
namespace Microsoft.Xna.Framework.Net
{
    internal static class NetworkingNamespace
    {
    }
}
