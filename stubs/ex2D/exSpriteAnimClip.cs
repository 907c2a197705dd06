// Stand-in for ex2D's exSpriteAnimClip: a list of timed frames and a wrap mode.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : ScriptableObject
{
	[System.Serializable]
	public class FrameInfo
	{
		public exAtlas atlas;
		public int index;
		// Seconds the frame is shown.
		public float length;
	}

	public WrapMode wrapMode = WrapMode.Once;
	public List<FrameInfo> frameInfos = new List<FrameInfo>();

	// Seconds: the frames' lengths added up.
	public float length
	{
		get
		{
			float length = 0.0f;
			foreach (FrameInfo frame in frameInfos)
			{
				length += frame.length;
			}
			return length;
		}
	}
}
