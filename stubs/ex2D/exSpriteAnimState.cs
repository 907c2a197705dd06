// Stand-in for ex2D's exSpriteAnimState: one clip registered on an exSpriteAnimation, with its speed and play time.
public class exSpriteAnimState
{
	public exSpriteAnimClip clip;
	public float speed = 1.0f;
	internal string name;
	internal float time;

	internal exSpriteAnimState(string name, exSpriteAnimClip clip)
	{
		this.name = name;
		this.clip = clip;
	}
}
