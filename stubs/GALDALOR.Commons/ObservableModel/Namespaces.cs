// Stands in for maker's namespaces that the project imports but takes nothing from (a using needs the namespace to exist).
namespace GALDALOR.Commons.ObservableModel.Utilities
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GALDALOR.Commons.ObservableModel.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GALDALOR.Commons.ObservableModel.CodeDom
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GALDALOR.Commons.ObservableModel.FastSerialization
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GALDALOR.Commons.Util
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GALDALOR.BRIX.Explorer.Core
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace GALDALOR.BRIX.Explorer.Services
{
    internal static class NamespacePlaceholder
    {
    }
}
