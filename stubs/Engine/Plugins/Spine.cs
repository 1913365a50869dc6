// Stand-in for the Spine runtime (namespace Spine): src imports it and uses nothing from it.
namespace Spine
{
    internal static class SpineNamespace { }
}
