// Stand-in for UnityEngine's YieldInstruction, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate and Coroutine, which the frame loop resumes.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// Scaled time, as Unity's.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	// A running routine. Yielding null (or anything not below) resumes after the next frame's Update;
	// WaitForSeconds once that much scaled time has passed; WaitForFixedUpdate after FixedUpdate;
	// WaitForEndOfFrame after LateUpdate; a Coroutine when it ends.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly string m_name;	// the iterator method's name, for StopCoroutine(string)
		internal bool m_done;
		readonly IEnumerator m_routine;
		object m_wait;			// what it last yielded
		int m_frame;			// the frame in which it did
		double m_resumeAt;		// scaled time a WaitForSeconds ends
		Coroutine m_waiter;		// a coroutine waiting for this one to end
		bool m_running;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_owner = owner;
			m_routine = routine;
			string type = routine.GetType().Name;	// the compiler names iterators "<Method>d__N"
			int open = type.IndexOf('<'), close = type.IndexOf('>');
			m_name = open >= 0 && close > open ? type.Substring(open + 1, close - open - 1) : type;
		}

		internal void Stop()
		{
			m_done = true;
		}

		// Whether it waits for this part of the frame: WaitForFixedUpdate or WaitForEndOfFrame, or
		// (phase null) the update part, which ends yields of earlier frames.
		internal bool Ready(Type phase)
		{
			if(m_done || m_running || m_wait is Coroutine) return false;
			if(phase != null) return m_wait != null && m_wait.GetType() == phase;
			return !(m_wait is WaitForFixedUpdate) && !(m_wait is WaitForEndOfFrame) && m_frame < Time.frameCount && Time.s_time >= m_resumeAt;
		}

		// Runs the routine to its next yield.
		internal void Advance()
		{
			if(m_running) return;
			m_running = true;
			try
			{
				while(!m_done)
				{
					bool more;
					try
					{
						more = m_routine.MoveNext();
					}
					catch(Exception e)
					{
						Engine.Report(e);
						Stop();
						return;
					}
					if(m_done) return;
					if(!more)
					{
						Finish();
						return;
					}
					object yielded = m_routine.Current;
					Coroutine child = yielded as Coroutine;
					if(child != null && child.m_done) continue;
					if(child != null) child.m_waiter = this;
					m_wait = yielded;
					m_frame = Time.frameCount;
					m_resumeAt = yielded is WaitForSeconds ? Time.s_time + ((WaitForSeconds)yielded).m_seconds - 1e-6 : 0.0;
					return;
				}
			}
			finally
			{
				m_running = false;
			}
		}

		void Finish()
		{
			Stop();
			Coroutine waiter = m_waiter;
			m_waiter = null;
			if(waiter != null && !waiter.m_done) waiter.Advance();
		}
	}
}
