using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreTests : GameTest
{
	// A room 100 square with a box in the middle, added as Room.InitPathfinder adds them.
	static Pathfinder Room(float obstacleMinY, float obstacleMaxY)
	{
		Pathfinder pathfinder = new Pathfinder();
		pathfinder.AddPolygon(new[] { new Vector2(0, 0), new Vector2(100, 0), new Vector2(100, 100), new Vector2(0, 100) }, false);
		pathfinder.AddPolygon(new[] { new Vector2(40, obstacleMinY), new Vector2(40, obstacleMaxY), new Vector2(60, obstacleMaxY), new Vector2(60, obstacleMinY) }, true);
		pathfinder.CalculateLinks(0);
		return pathfinder;
	}

	[Fact]
	public void PathfinderWalksRoundAnObstacleTheShortWayAndNeverThroughIt()
	{
		Pathfinder pathfinder = Room(20, 80);
		Vector2 goal = new Vector2(80, 30);
		// A goal in sight is walked to straight.
		Assert.Equal(goal, pathfinder.FindNextPoint(new Vector2(80, 90), goal));

		// The goal is nearer round the bottom of the box: first to its near bottom corner, off the wall.
		Vector2 at = new Vector2(20, 30);
		Assert.InRange((pathfinder.FindNextPoint(at, goal) - new Vector2(40, 20)).magnitude, 1f, 3f);
		int steps = 0;
		while (at != goal && steps++ < 5)
		{
			Vector2 next = pathfinder.FindNextPoint(at, goal);
			for (float t = 0; t <= 1; t += 0.01f)
			{
				Vector2 p = Vector2.Lerp(at, next, t);
				Assert.False(p.x > 40 && p.x < 60 && p.y > 20 && p.y < 80, "through the obstacle at " + p);
			}
			at = next;
		}
		Assert.Equal(goal, at);
		Assert.InRange(steps, 2, 3);

		// A wall across the whole room leaves no way round: the goal itself is given, by design.
		Assert.Equal(goal, Room(-10, 110).FindNextPoint(new Vector2(20, 30), goal));
	}

	[Fact]
	public void AnimStatesMoveOnTimeOnClipFinishAndByQueueOnlyWhereAllowed()
	{
		exSpriteAnimClip clip = new exSpriteAnimClip { name = "Spin" };
		clip.frameInfos.Add(new exSpriteAnimClip.FrameInfo { length = 0.25f });
		AnimStateMachine states = null;
		Engine.Build(() =>
		{
			GameObject prop = new GameObject("Prop");
			prop.AddComponent<exSpriteAnimation>();
			states = prop.AddComponent<AnimStateMachine>();
			states.m_states = new List<AnimState>
			{
				new AnimState { m_name = "Idle", m_transitionOnTime = new MinMaxRange(0.5f) },
				new AnimState { m_name = "Spin", m_animation = clip, m_transitionOnFinish = true, m_nextState = "Rest" },
				new AnimState { m_name = "Broken" },
				new AnimState { m_name = "Rest", m_allowedTransitions = AnimState.eStates.State0 },
			};
		});
		Engine.Run(25);
		Assert.Equal("Idle", states.GetStateName());
		Engine.Run(10);
		Assert.Equal("Spin", states.GetStateName());
		Assert.True(states.GetComponent<exSpriteAnimation>().IsPlaying("Spin"));
		Engine.Run(5);
		Assert.Equal("Spin", states.GetStateName());
		Engine.Run(10);
		Assert.Equal("Rest", states.GetStateName());

		// Rest allows only Idle: Broken is refused whether set, queued or sent.
		states.SetState("Broken");
		states.QueueState("Broken");
		Engine.Step();
		states.gameObject.SendMessage("AnimSetState", "Broken");
		Assert.Equal("Rest", states.GetStateName());

		// A queued state waits for the next update.
		states.QueueState("Idle");
		Assert.Equal("Rest", states.GetStateName());
		Engine.Step();
		Assert.Equal("Idle", states.GetStateName());
		AssertNoScriptErrors();
	}

	[Fact]
	public void ModifiersApplyByPriorityLowestFirstAndRemoveBySource()
	{
		ValueModifierStack stack = new ValueModifierStack();
		stack.Add("Gear", ValueModifier.eModifierType.Add, 10, 0);
		stack.Add("Gear", ValueModifier.eModifierType.Multiply, 3, 5);
		stack.Add("Late", ValueModifier.eModifierType.Add, 1, 5);
		stack.Add(new ValueModifier("Base", ValueModifier.eModifierType.Multiply, 2, -128));
		// ((1 * 2) + 10) * 3 + 1: equal priorities keep the order they were added in.
		Assert.Equal(37f, stack.Modify(1));
		stack.Remove("Gear");
		Assert.Equal(3f, stack.Modify(1));
	}
}
