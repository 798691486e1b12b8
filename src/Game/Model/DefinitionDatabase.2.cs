/*
 * Looks definitions up by Identifier in a fixed array, scanning on the first request for an ID and
 * remembering hits in a dictionary.
 */
using System.Collections.Generic;

namespace Game.Model
{
	[System.Serializable]
	public class DefinitionDatabase<T> where T : DefinitionDatabaseIndexable
	{
		#region Fields
		private T[] elements;
		private Dictionary<int, T> cache = new Dictionary<int, T>();
		#endregion
		
		#region Constructors
		public DefinitionDatabase(T[] elements)
		{
			this.elements = elements;
		}
		#endregion

		#region Methods
		public T WithID(int identifier)
		{
			T world = default(T);
			// Only hits are cached, so an unknown ID rescans the whole array on every call and
			// returns default(T). With duplicate IDs, the first element in array order wins.
			if (!cache.TryGetValue(identifier, out world))
			{
				for (int i = 0; i < elements.Length; ++i)
				{
                    T def = elements[i];
                    if (def == null)
                    {
                        continue;
                    }

					if (def.Identifier == identifier)
					{
						world = elements[i];
						cache[identifier] = elements[i];
						break;
					}
				}
			}
			return world;
		}
		#endregion
	}
}
