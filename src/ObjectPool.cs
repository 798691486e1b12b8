using UnityEngine;
using System;

public class ObjectPool : MonoBehaviour 
{
	public void Register(GameObject obj, int count)
	{
	}

	/// <summary>
	/// This always creates a new copy. Nothing is kept or reused here.
	/// </summary>
	public UnityEngine.Object Instantiate(UnityEngine.Object original)
	{
		UnityEngine.Object holder = UnityEngine.Object.Instantiate(original);

		return holder;
	}
}
