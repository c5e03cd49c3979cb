// Stand-in for plug-in namespaces that src/ only imports (MiniJSON, FullSerializer, DOTween, SA.CrossPlatform.UI, GameDataEditor, GameDevUtils).
namespace Utils.MiniJSON
{
	internal static class NamespaceMarker
	{
	}
}

namespace FullSerializer
{
	internal static class NamespaceMarker
	{
	}
}

namespace DG.Tweening
{
	internal static class NamespaceMarker
	{
	}
}

namespace SA.CrossPlatform.UI
{
	internal static class NamespaceMarker
	{
	}
}

namespace GameDataEditor
{
	internal static class NamespaceMarker
	{
	}
}

namespace GameDevUtils
{
	internal static class NamespaceMarker
	{
	}
}
