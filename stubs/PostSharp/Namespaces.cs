// Stand-in for PostSharp: the programs import PostSharp.Extensibility and use nothing from it, so the namespace only
// has to exist.
namespace PostSharp.Extensibility { internal static class NamespaceMarker { } }
// Some data objects also import PostSharp.Laos.
namespace PostSharp.Laos { internal static class NamespaceMarker { } }
