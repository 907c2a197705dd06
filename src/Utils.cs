using UnityEngine;
using System.Collections.Generic;

public static class Utils
{
	public static bool IsOnline
	{
		get { return (Network.peerType != NetworkPeerType.Disconnected); }
	}

	public static bool IsOffline
	{
		get { return (Network.peerType == NetworkPeerType.Disconnected); }
	}

	/// <summary>
	/// Normalises the vector in place and returns its length before; a zero vector stays zero.
	/// </summary>
	public static float NormalizeMag(ref Vector2 v)
	{
		float mag = v.magnitude;
		if (mag > 0.00001f)
		{
			v = v * (1.0f / mag);
		}
		else
		{
			v = Vector2.zero;
		}
		return mag;
	}

	/// <summary>
	/// The rotation about z that turns the x axis onto the direction.
	/// </summary>
	public static Quaternion GetDirectionRotation(this Vector2 direction)
	{
		return Quaternion.Euler(0.0f, 0.0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
	}

	public static Vector2 GetVector2Tangent(Vector2 v)
	{
		return new Vector2(-v.y, v.x);
	}

	public static Vector2 GetVector2TangentR(Vector2 v)
	{
		return new Vector2(v.y, -v.x);
	}

	public static bool IsInLayerMask(this GameObject obj, LayerMask mask)
	{
		return ((mask.value & (1 << obj.layer)) != 0);
	}

	public static bool Approximately(float a, float b, float tolerance)
	{
		return (Mathf.Abs(a - b) <= tolerance);
	}

	/// <summary>
	/// Rounds to the nearest multiple of snap.
	/// </summary>
	public static float Snap(float value, float snap)
	{
		return Mathf.RoundToInt(value / snap) * snap;
	}

	public static Vector2 Snap(Vector2 value, float snap)
	{
		return new Vector2(Snap(value.x, snap), Snap(value.y, snap));
	}

	/// <summary>
	/// Brings the angle within half a turn of the middle of min..max, then clamps it to min..max,
	/// so -10 and 350 clamp alike.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max)
	{
		float middle = (min + max) * 0.5f;
		angle = middle + Mathf.DeltaAngle(middle, angle);
		return Mathf.Clamp(angle, min, max);
	}

	/// <summary>
	/// Maps value from inMin..inMax onto outMin..outMax, clamped to the ends.
	/// </summary>
	public static float Interpolate(float outMin, float outMax, float inMin, float inMax, float value)
	{
		return Mathf.Lerp(outMin, outMax, Mathf.InverseLerp(inMin, inMax, value));
	}

	/// <summary>
	/// Cubic ease in and out over 0..1; t is clamped to 0..1.
	/// </summary>
	public static float EaseCubic(float t)
	{
		t = Mathf.Clamp01(t);
		if (t < 0.5f)
		{
			return 4.0f * t * t * t;
		}
		float u = 1.0f - t;
		return 1.0f - 4.0f * u * u * u;
	}

	/// <summary>
	/// Crossing test: a point is inside when a ray from it crosses the outline an odd number of
	/// times.
	/// </summary>
	public static bool IsPointInPolygon(Vector2 point, IList<Vector2> polygon)
	{
		bool inside = false;
		for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
		{
			Vector2 a = polygon[i];
			Vector2 b = polygon[j];
			if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
			{
				inside = !inside;
			}
		}
		return inside;
	}

	/// <summary>
	/// Turns a width given as a ratio of a 16:9 (1920x1080) screen into a ratio of the camera's
	/// width, so the same height gives the same size at any aspect.
	/// </summary>
	public static float NormalizeScreenRatioTo1080X(Camera camera, float value)
	{
		return value * (1920.0f / 1080.0f) / camera.aspect;
	}

	/// <summary>
	/// Seconds since 1970-01-01 UTC.
	/// </summary>
	public static int GetUnixTimestamp()
	{
		return (int)(System.DateTime.UtcNow - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
	}

	public static T[] CreateFilledArray<T>(int length, T value)
	{
		T[] array = new T[length];
		for (int i = 0; i < length; i++)
		{
			array[i] = value;
		}
		return array;
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	/// <summary>
	/// Gives a clipped portrait the colour ramp of the paletted sprite it shows, on the clip
	/// shader; other sources leave the target as it is.
	/// </summary>
	public static void SetPalettedClipShader(Renderer source, Renderer target)
	{
		if (source == null || target == null || source.sharedMaterial == null || source.sharedMaterial.shader == null)
		{
			return;
		}
		if (source.sharedMaterial.shader.name != Constants.STR_SHADER_SPRITEPALETTED)
		{
			return;
		}
		target.material.shader = Constants.Get.m_clipShader;
		target.material.SetTexture(Constants.STR_COLORRAMP, source.sharedMaterial.GetTexture(Constants.STR_COLORRAMP));
	}
}
