/*
 * Hands out copies of Unity objects by calling Object.Instantiate on each request, with no reuse.
 */
using UnityEngine;
using System;

public class ObjectPool : MonoBehaviour 
{
	public void Register(GameObject obj, int count)
	{
	}

	public T Instantiate<T>(T original) where T : UnityEngine.Object
	{
		T holder = UnityEngine.Object.Instantiate(original);

		return holder;
	}
}
