/*
 * Records one subscription to a shared property: its object, an optional callback user, its kind,
 * and whether it is notified while inactive.
 */
using UnityEngine;

public class SharedPropertyUse
{
	public enum UseType
	{
		writer,
		reader,
		condition
	}

	public GameObject Obj;

	public ISharedPropertyUser User;

	public UseType Use;

	public bool EvenWhenDisabled;

	public SharedPropertyUse(GameObject G, ISharedPropertyUser R, UseType T)
	{
		User = R;
		Use = T;
		Obj = G;
	}

	public SharedPropertyUse(GameObject R, UseType T)
	{
		Obj = R;
		Use = T;
	}
}
