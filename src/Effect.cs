/*
 * Runs one spawned visual effect from setup to removal. Start registers the configured clips with
 * the sprite animation component and calls OnSpawn, which applies offset and snapping, spawns a
 * companion effect, then picks orientation and clip from the spawn angle. Update despawns the
 * object once its animation stops or its lifetime ends, fading alpha near the end, and spawns an
 * optional follow-up effect first.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Generic effect behaviour. Can be triggered from within an animation.
/// </summary>
public class Effect : MonoBehaviour 
{	
	[SerializeField] bool 	m_destroyOnAnimEnd = true;
	[SerializeField] float 	m_destroyAfterTime = 0;
	[SerializeField] float 	m_fadeOutTime = 0;
	
	[SerializeField] GameObject m_alsoSpawn;
	[SerializeField] GameObject m_spawnOnDestroy;
	
	[SerializeField] bool 	m_freeRotate = true;
	[SerializeField] float 	m_snap = 0;
	[SerializeField] bool 	m_canFlip = true;
	
	[SerializeField] MinMaxRange m_offsetX = new MinMaxRange(0);
	[SerializeField] MinMaxRange m_offsetY = new MinMaxRange(0);
	[SerializeField] MinMaxRange m_startAngle = new MinMaxRange(0);
	[SerializeField] MinMaxRange m_startFrame = new MinMaxRange(0);
	
	[SerializeField] bool m_randomAnimation = false;
	
	[SerializeField] exSpriteAnimClip m_animationDefault;
	[SerializeField] List<AnimAngle> m_angleAnimations;
	
	exSpriteAnimation 	m_animComponent;
	exSprite 			m_spriteComponent;
	float 				m_timeSinceSpawn;
	Quaternion 			m_originalRotation;	
	
	float 				m_fadeAlphaStart = 1.0f;
	static private readonly Quaternion FLIP_ROTATION = Quaternion.AngleAxis(180.0f, new Vector3(0, 0, 1));	
	
	public Quaternion GetOriginalRotation()
	{
		return this.m_originalRotation;
	}
	
	public void OnDirectionChange(Vector2 direction)
	{
		if(m_canFlip)
		{
			// Mirrors only when the x scale's sign disagrees with the direction's, so repeated
			// calls with the same direction change nothing.
			if((this.transform.localScale.x < 0) != (direction.x < 0))
			{	
				this.transform.localScale = new Vector3(-this.transform.localScale.x, this.transform.localScale.y, this.transform.localScale.z);	
			}
		}
		
		if(m_freeRotate)
		{
			// When mirrored, the extra half turn cancels the reversal caused by the negative x
			// scale.
			this.transform.rotation = (this.transform.localScale.x < 0)
				? Utils.GetDirectionRotation(direction) * FLIP_ROTATION
				: Utils.GetDirectionRotation(direction);
		}
	}
					
	void Start()
	{
		m_animComponent = this.GetComponent<exSpriteAnimation>();		
		m_spriteComponent = this.GetComponent<exSprite>();		
		
		// Clips are registered before OnSpawn because InitialiseOrientation and the random pick
		// play them from the component's list.
		if(m_animationDefault != null && m_animComponent != null)
		{
			m_animComponent.AddAnimation(m_animationDefault);	
		}
		
		if(m_angleAnimations != null && m_animComponent != null)
		{
			foreach(AnimAngle angleAnim in m_angleAnimations)
			{
				if(angleAnim.m_animation)
				{
					m_animComponent.AddAnimation(angleAnim.m_animation);
				}
			}
		}
		
		OnSpawn();
	}

	void Recycle(GameObject prefab)
	{
		m_timeSinceSpawn = 0;
		m_originalRotation = prefab.transform.localRotation;
		if(m_spriteComponent != null)
		{
			exSprite prefabSprite = prefab.GetComponent<exSprite>();
			m_spriteComponent.color = m_spriteComponent.color.WithAlpha(prefabSprite != null ? prefabSprite.color.a : 1.0f);
		}
		m_fadeAlphaStart = 1.0f;
	}
		
    void OnSpawn() 
    {
		if(m_animComponent != null && m_animComponent.playAutomatically)
		{
			m_animComponent.PlayDefault();
		}
		
		if((int)m_offsetX != 0 || (int)m_offsetY != 0)
		{
			this.transform.Translate(new Vector3(m_offsetX, m_offsetY, 0.0f));
		}
         
        if(m_snap > float.Epsilon)
        {
        	this.transform.position = Utils.Snap(this.transform.position, m_snap).WithZ(this.transform.position.z);
        }
		
		if(m_alsoSpawn)
		{
			GameObject effect = ExtentionsMethodsPool.SpawnBegin(m_alsoSpawn, (Vector2)this.transform.position, this.transform.rotation);
			effect.transform.localScale = this.transform.localScale;
			
			// The message lets other components on this object adjust the companion effect between
			// SpawnBegin and SpawnFinalize.
			this.SendMessage(Constants.MSG_ONOBJECTSPAWN, effect, SendMessageOptions.DontRequireReceiver);
			
			ExtentionsMethodsPool.SpawnFinalize(effect);	
		}
		
		InitialiseOrientation();
		
		// This runs after InitialiseOrientation, which skips its own Play when random animation is
		// on.
		if(m_randomAnimation && m_animComponent != null)
		{	
			m_animComponent.Play(m_animComponent.animations[UnityEngine.Random.Range(0, m_animComponent.animations.Count)].name, (int)m_startFrame.GetRandom());
		}
    }
        
    void Update() 
    {
    	bool destroy = false;
    	if(m_destroyOnAnimEnd && m_animComponent != null && m_animComponent.IsPlaying() == false)
    	{
    		destroy = true;
    	}
    	
    	m_timeSinceSpawn += Time.deltaTime;    		
    	if(m_destroyAfterTime > 0 && m_timeSinceSpawn >= m_destroyAfterTime)
    	{
    		destroy = true;
    	}
    	else if(m_destroyAfterTime > 0 && m_fadeOutTime > 0)
    	{
    		// Fades over the last m_fadeOutTime seconds: with a lifetime of 2 and a fade of 0.5,
    		// at 1.75 seconds the ratio is (1.75 - 1.5) / 0.5 = 0.5, giving half the starting
    		// alpha.
    		if(m_timeSinceSpawn > m_destroyAfterTime - m_fadeOutTime)
    		{
    			m_spriteComponent.color = m_spriteComponent.color.WithAlpha(Mathf.Lerp(m_fadeAlphaStart, 0, (m_timeSinceSpawn - (m_destroyAfterTime - m_fadeOutTime)) / m_fadeOutTime));
    		}
    		else
    		{
    			// Until the fade starts, the current alpha is captured so the fade begins from it.
    			m_fadeAlphaStart = m_spriteComponent.color.a;
    		}
    	}

    	if(destroy)
    	{
    		// The follow-up spawns before Despawn so it takes this object's position, rotation and
    		// scale.
    		SpawnOnDestroy();    	
    		ExtentionsMethodsPool.Despawn(this.gameObject);    		
    	}
	}
	
	private void InitialiseOrientation()
	{				
		// A negative x scale counts as a half turn: z of 270 mirrored becomes 450, then 90 after
		// wrapping, and the scale copy is made positive.
		float angle = this.transform.eulerAngles.z;		
		Vector3 scale = this.transform.localScale;
				
		if(scale.x < 0)
		{
			angle += 180;
			scale.x = Mathf.Abs(scale.x);
		}
				
		while(angle >= 360)
		{
			angle -= 360;
		}
		
		while(angle < 0)
		{
			angle += 360;
		}
		
		m_originalRotation.eulerAngles = new Vector3(0, 0, angle + m_startAngle + (m_canFlip && scale.x < 0 ? 180 : 0));
				
		exSpriteAnimClip animation = m_animationDefault;
		foreach(AnimAngle angleAnim in m_angleAnimations)
		{
			// These loops rewrite the ranges stored in the list entries, so the normalisation
			// persists on later spawns.
			while(angleAnim.m_angleRange.m_min >= 360)
			{	
				angleAnim.m_angleRange.m_min -= 360;
			}
			
			while(angleAnim.m_angleRange.m_max < 0)
			{	
				angleAnim.m_angleRange.m_max += 360;
			}
			
			// The first entry whose range strictly contains the angle wins; an angle on either
			// bound does not match.
			if(angleAnim.m_animation && angle > angleAnim.m_angleRange.Min && angle < angleAnim.m_angleRange.Max)
			{
				animation = angleAnim.m_animation;
				break;
			}
		}
				
		if(m_animComponent != null)		
		{
			if(animation == null && m_animComponent.animations.Count > 0)
			{				
				animation = m_animComponent.animations[0];
			}

			if(animation && !m_randomAnimation)
			{
				m_animComponent.Play(animation.name, (int)(float)m_startFrame);
			}
		}
		
		// Angles strictly between 90 and 270 face left; scale.x is non-negative here, so a flip
		// mirrors the sprite and adds a half turn, turning 135 into 315.
		bool flip = m_canFlip && (angle > 90 && angle < 270);		
		if((scale.x < 0) != flip)
		{			
			angle += 180;
			scale.x = -scale.x;
		}
		
		if(!m_freeRotate)
		{
			angle = 0;
		}
		
		angle += m_startAngle;
		this.transform.eulerAngles = new Vector3(0, 0, angle);
		this.transform.localScale = scale;
	}
	
	void SpawnOnDestroy()
	{
		if(m_spawnOnDestroy)
		{			
			GameObject effect = ExtentionsMethodsPool.SpawnBegin(m_spawnOnDestroy, (Vector2)this.transform.position, this.transform.rotation);
			effect.transform.localScale = this.transform.localScale;
			this.SendMessage(Constants.MSG_ONOBJECTSPAWN, effect, SendMessageOptions.DontRequireReceiver);
			
			ExtentionsMethodsPool.SpawnFinalize(effect);
		}
	}
			
	/// <summary>
	/// These public methods take a float so animation events can call them; levels one to five go
	/// from tiny to mega shake.
	/// </summary>
	public void AnimShake1(float time)
	{	
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Tiny);
	}

	public void AnimShake2(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Soft);
	}

	public void AnimShake3(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Medium);
	}

	public void AnimShake4(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Hard);
	}

	public void AnimShake5(float time)
	{
		SystemLevel.GetCamera().Shake(time, CameraMain.eShake.Mega);
	}

	public void AnimSlowMo(float speed)
	{		
		// Slow motion is keyed by this object's name, so begin, pause and end calls from one
		// object pair up.
		SystemTime.SlowMoBegin(this.name, speed);
	}

	public void AnimSlowMoEnd()
	{		
		SystemTime.SlowMoEnd(this.name);	
	}

	public void AnimSlowMoPause(float time)
	{		
		SystemTime.SlowMoPause(this.name, time);
	}		

	private void AnimPlayAnim(UnityEngine.Object animation)
	{
		Animation rootAnimation = this.GetComponent<Animation>();
		AnimationClip clip = animation as AnimationClip;
		// Play returns false when the clip isn't on the Animation component, so it is added under
		// its own name and played.
		if(rootAnimation != null && clip != null && rootAnimation.Play(clip.name) == false)
		{						
			rootAnimation.AddClip(clip, clip.name);
			rootAnimation.Play(clip.name);
		}
	}
			
	void MsgSpawnOnDestroy()
	{
		SpawnOnDestroy();
	}
}
