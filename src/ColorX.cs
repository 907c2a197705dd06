using UnityEngine;

public static class ColorX
{
	/// <summary>
	/// "RRGGBB", as rich-text colour tags take it; alpha is left out.
	/// </summary>
	public static string RGBToHex(Color color)
	{
		return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
	}

	private static int ToByte(float value)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(value) * 255.0f);
	}
}
