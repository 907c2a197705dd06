// Stand-in for the SmartLocalization namespace: the game imports it but uses none of its types.
namespace SmartLocalization
{
	internal static class NamespaceAnchor
	{
	}
}
