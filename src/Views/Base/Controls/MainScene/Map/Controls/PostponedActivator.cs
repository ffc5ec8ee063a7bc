/*
 * Queues targets and hands them to an action a fixed number per call, last queued first, so a
 * coroutine can spread work over frames.
 */
using System;
using System.Collections.Generic;

namespace Assets.Views.Base.Controls.MainScene.Map.Controls
{
public class PostponedActivator<T>
{
	private readonly Action<T> _activator;

	private readonly List<T> _postponedObjects = new List<T>();

	public PostponedActivator(Action<T> activator)
	{
		_activator = activator;
	}

	public bool Empty
	{
		get
		{
			return _postponedObjects.Count == 0;
		}
	}

	public void PostponeTargetActivation(T target)
	{
		_postponedObjects.Add(target);
	}

	public void RemoveTarget(T target)
	{
		_postponedObjects.Remove(target);
	}

	public void Clear()
	{
		_postponedObjects.Clear();
	}

	public bool TryActivateObjects(int count)
	{
		int beginIndex = _postponedObjects.Count - 1;
		// Walks from the end at most count items, e.g. 5 queued and count 3 processes indices 4, 3
		// and 2 and returns false.
		for (int i = beginIndex; beginIndex - count < i && i >= 0; i--)
		{
			_activator(_postponedObjects[i]);
			_postponedObjects.RemoveAt(i);
		}
		bool activationEnded = _postponedObjects.Count == 0;
		return activationEnded;
	}
}
}
