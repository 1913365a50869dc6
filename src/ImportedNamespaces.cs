// Namespaces that files import and that hold no type used here.
namespace Battle { }
namespace TenCountCommon { }
