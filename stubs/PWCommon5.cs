// Plain stand-in for the PWCommon5 namespace, written for this project; it is not that library. The
// scripts only import the namespace and use nothing from it, so it holds one placeholder type that
// lets the using directive compile.
namespace PWCommon5
{
    internal static class NamespaceAnchor
    {
    }
}
