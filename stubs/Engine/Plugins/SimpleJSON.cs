// Stand-in for the SimpleJSON library (namespace SimpleJSON): src imports it and uses nothing from it.
namespace SimpleJSON
{
    internal static class SimpleJSONNamespace { }
}
