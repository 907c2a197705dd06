using UnityEngine;
using System.Collections;

/// <summary>
/// Things to yield on in coroutines. The For… ones are plain yield instructions; the Wait…
/// ones run on the given owner, so the wait stops with the owner's coroutines.
/// </summary>
public static class Wait
{
	public static YieldInstruction ForTime(float time)
	{
		return new WaitForSeconds(time);
	}

	public static YieldInstruction ForEndOfFrame()
	{
		return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Counts game time, so slow motion stretches the wait.
	/// </summary>
	public static Coroutine WaitForTime(MonoBehaviour owner, float time)
	{
		return owner.StartCoroutine(CoroutineWaitForTime(time));
	}

	public static Coroutine WaitForEndOfFrame(MonoBehaviour owner)
	{
		return owner.StartCoroutine(CoroutineWaitFor(new WaitForEndOfFrame()));
	}

	public static Coroutine WaitForFixedUpdate(MonoBehaviour owner)
	{
		return owner.StartCoroutine(CoroutineWaitFor(new WaitForFixedUpdate()));
	}

	private static IEnumerator CoroutineWaitForTime(float time)
	{
		while (time > 0.0f)
		{
			yield return null;
			time -= Time.deltaTime;
		}
	}

	private static IEnumerator CoroutineWaitFor(YieldInstruction instruction)
	{
		yield return instruction;
	}
}
