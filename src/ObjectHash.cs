/*
 * Looks up objects in a serialized array by name, caching each found match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ObjectHash<T> where T : UnityEngine.Object
{
	private readonly Dictionary<string, T> _objectsDictionary = new Dictionary<string, T>();
	public T[] Objects;

	public T this[string objectName]
	{
		get
		{
			T ret = null;
			// On a miss it scans Objects in order and takes the first with that name; names not
			// found are not cached and return null.
			if (!_objectsDictionary.TryGetValue(objectName, out ret))
			{
				for (int i = 0; i < Objects.Length; i++)
				{
					if (Objects[i].name == objectName)
					{
						_objectsDictionary[objectName] = Objects[i];
						ret = Objects[i];
						break;
					}
				}
			}
			return ret;
		}
	}
}

[Serializable]
public class SpriteHash : ObjectHash<Sprite>
{
}
