// Stand-in for the editor namespaces that src/ only imports (UnityEditor, UnityEditor.iOS.Xcode); the editor is not part of a game build.
namespace UnityEditor
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEditor.iOS.Xcode
{
	internal static class NamespaceMarker
	{
	}
}
