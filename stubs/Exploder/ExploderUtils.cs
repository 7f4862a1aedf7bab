// Stand-in for the Exploder asset's namespace Exploder.Utils (imported by PathsManager.cs, nothing used from it).
namespace Exploder.Utils
{
    // A namespace with no type does not reach the game assembly: this keeps `using Exploder.Utils;` valid.
    internal static class Placeholder
    {
    }
}
