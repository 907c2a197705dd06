/*
 * Declares the kinds of replay sample and a sample record that pairs a kind with a boxed payload;
 * Start builds one Rotation sample whose payload is a float.
 */
using UnityEngine;

public class ReplayManager : MonoBehaviour 
{
	enum SampleType
	{
		
		None			= 0,
		
		NewSprite,
		NewFont,
		EndSprite,
		EndFont,
		

		Position,
		Scale,
		Rotation,
		
		Sprite,
		SpriteTintColor,
		Color,
		
		FontText,
		
		Count
	};
	
	struct Sample
	{
		public SampleType m_type;
		public object m_data;
	}
	
	struct ObjectData
	{
		GameObject m_object;
	}
	
	// Use this for initialization
	void Start () 
	{
		Sample s = new Sample();
		s.m_data = 5.0f;
		s.m_type = SampleType.Rotation;
		
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
