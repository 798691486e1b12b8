/*
 * On Awake, instantiates the Parent prefab, when set, as a child named Base of this object.
 */
using UnityEngine;

public class PrefabCreator : MonoBehaviour 
{
	public GameObject Parent;

	void Awake () 
	{
		if (Parent != null)
		{
			GameObject holder = GameObject.Instantiate (Parent) as GameObject;
			holder.transform.SetParent(transform);
			holder.transform.name = "Base";
		}		
	}
}
