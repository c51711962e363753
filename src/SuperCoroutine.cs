using System;
using System.Collections;
using UnityEngine;

public class SuperCoroutine
{
	public SuperCoroutineState state { get; private set; }

	private float delais;
	private IEnumerator routine;

	public SuperCoroutine(IEnumerator routine, float delais = 0)
	{
		this.routine = routine;
		this.delais = delais;
		this.state = SuperCoroutineState.Ready;
	}

	/// <summary>
	/// Runs the action on the first step, after any delay, then yields one frame.
	/// </summary>
	private static IEnumerator FunctionToIEnumerator(Action function)
	{
		function();
		yield return null;
	}

	public SuperCoroutine(Action function, float delais = 0)
		: this(FunctionToIEnumerator(function), delais)
	{ }

	private IEnumerator ieStart()
	{
		if (state != SuperCoroutineState.Ready)
		{
			throw new InvalidOperationException("Impossible de lancer la coroutine dans l'état : " + state);
		}

		state = SuperCoroutineState.Running;

		if (delais != 0)
		{
			yield return WaitDelais(this);
		}

		// A Stop during the delay ends here before the routine takes a step.
		if (state == SuperCoroutineState.Finished)
		{
			yield break;
		}

		while (routine.MoveNext())
		{
			// Passing on each yielded value keeps waits such as WaitForSeconds working; Pause and
			// Stop are only seen after that step ends.
			yield return routine.Current;

			while (state == SuperCoroutineState.Paused)
			{
				yield return null;
			}

			if (state == SuperCoroutineState.Finished)
			{
				break;
			}
		}

		state = SuperCoroutineState.Finished;
	}

	private static IEnumerator WaitDelais(SuperCoroutine superCoroutine)
	{
		float time = 0;

		while (time < superCoroutine.delais)
		{
			while (superCoroutine.state == SuperCoroutineState.Paused)
			{
				yield return null;
			}

			if (superCoroutine.state == SuperCoroutineState.Finished)
			{
				yield break;
			}

			// Delay follows scaled frame time and skips paused frames; 0.5 at 60 fps takes about
			// 30 frames.
			time += Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator ieWaitEndSuperCoroutine(SuperCoroutine superCoroutineToWait, Action function)
	{
		// If the watched coroutine never finishes, or is never started, the action never runs.
		while (!superCoroutineToWait.IsFinished())
			yield return null;
		function();
	}

	private IEnumerator ieWaitEndSuperCoroutine(SuperCoroutine superCoroutineToWait, IEnumerator iEnumerator)
	{
		while (!superCoroutineToWait.IsFinished())
			yield return null;
		// The chained routine is run to the end, passing on whatever it yields.
		while(iEnumerator.MoveNext())
			yield return iEnumerator.Current;
	}

	public SuperCoroutine ToDoWhenFinished(Action function)
	{
		return new SuperCoroutine(ieWaitEndSuperCoroutine(this, function));
	}

	public SuperCoroutine ToDoWhenFinished(IEnumerator iEnumerator)
	{ 
		return new SuperCoroutine(ieWaitEndSuperCoroutine(this, iEnumerator));
	}

	/// <summary>
	/// Returns this so calls can chain.
	/// </summary>
	public SuperCoroutine Start(MonoBehaviour coroutineLauncher)
	{
		if (routine == null)
		{
			throw new ArgumentNullException("pas de routine");
		}

		coroutineLauncher.StartCoroutine(ieStart());

		return this;
	}

	public void Stop()
	{
		if (state != SuperCoroutineState.Running && state != SuperCoroutineState.Paused)
		{
			throw new InvalidOperationException("Impossible de stoper la coroutine dans l'état : " + state);
		}

		state = SuperCoroutineState.Finished;
	}

	public void Pause()
	{
		if (state != SuperCoroutineState.Running)
		{
			throw new InvalidOperationException("Impossible de mettre en pause la coroutine dans l'état : " + state);
		}

		state = SuperCoroutineState.Paused;
	}

	public void Resume()
	{
		if (state != SuperCoroutineState.Paused)
		{
			throw new InvalidOperationException("Impossible de continuer la coroutine dans l'état : " + state);
		}

		state = SuperCoroutineState.Running;
	}

	/// <summary>
	/// Requires an enumerator that supports Reset; enumerators from C# iterator methods throw
	/// NotSupportedException.
	/// </summary>
	public void Reset()
	{
		if (state != SuperCoroutineState.Finished)
		{
			throw new InvalidOperationException("Impossible de reset la coroutine dans l'état : " + state);
		}

		routine.Reset();

		state = SuperCoroutineState.Ready;
	}

	public bool IsRunning()
	{
		return state == SuperCoroutineState.Running ? true : false;
	}

	public bool IsReady()
	{
		return state == SuperCoroutineState.Ready ? true : false;
	}

	public bool IsPaused()
	{
		return state == SuperCoroutineState.Paused ? true : false;
	}

	public bool IsFinished()
	{
		return state == SuperCoroutineState.Finished ? true : false;
	}
}
