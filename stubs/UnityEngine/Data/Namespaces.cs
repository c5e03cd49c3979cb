// Stand-in for engine namespaces that src/ only imports: a namespace exists in an assembly only through a type in it.
namespace Unity.Profiling
{
	internal static class NamespaceMarker
	{
	}
}

namespace Unity.Collections
{
	internal static class NamespaceMarker
	{
	}
}

namespace Unity.Collections.LowLevel.Unsafe
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.iOS
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.Scripting
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.Bindings
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngineInternal
{
	internal static class NamespaceMarker
	{
	}
}
