// Stand-in for ex2D's namespaces ex2D and ex2D.Detail: the game imports them; its ex2D types are global.
namespace ex2D
{
	internal static class NamespaceAnchor
	{
	}
}

namespace ex2D.Detail
{
	internal static class NamespaceAnchor
	{
	}
}
