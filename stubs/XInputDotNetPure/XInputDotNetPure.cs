// Stand-in for the XInputDotNetPure namespace: the game imports it but uses none of its types (no pads).
namespace XInputDotNetPure
{
	internal static class NamespaceAnchor
	{
	}
}
