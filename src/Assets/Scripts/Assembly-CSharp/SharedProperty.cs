/*
 * Holds a named string value shared between objects, with a cached float view and a list of
 * subscribed users. Set, SetValue, SetNumeric and SetFromCache change Value only when the new
 * value differs. Each such change marks the float cache stale where needed and calls Notify, which
 * calls PropertyUpdated on reader users. While InteractionSystem is recording, Set and live Get go
 * through its cache instead of Value. Connect, Link, Depend and DependAlways add users of each
 * kind, and Unsubscribe removes the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SharedProperty : MonoBehaviour
{
	public string Name;

	public string Value;

	public bool Animatable = true;

	[HideInInspector]
	private bool Changed;

	public List<SharedPropertyUse> Users = new List<SharedPropertyUse>();

	/// <summary>
	/// NaN marks the cache as not yet parsed or not numeric.
	/// </summary>
	private float FloatValue = float.NaN;

	public float AsFloat
	{
		get
		{
			// Re-parses after a change or while the cache is NaN. An unparseable Value leaves the
			// cache at NaN, so text is parsed again on every read.
			if (Changed || float.IsNaN(FloatValue))
			{
				try
				{
					FloatValue = float.Parse(Value);
				}
				catch
				{
					FloatValue = float.NaN;
				}
			}
			Changed = false;
			return FloatValue;
		}
	}

	public string Get(bool LiveData = false)
	{
		if (LiveData)
		{
			if (InteractionSystem.ISys.Recording)
			{
				return InteractionSystem.ISys.CacheGet(this);
			}
			return Value;
		}
		return Value;
	}

	/// <summary>
	/// Unlike AsFloat, this never stores into the cache, and a failed parse gives 0 rather than
	/// NaN.
	/// </summary>
	public float GetNumeric(bool LiveData = false)
	{
		if (LiveData)
		{
			InteractionSystem component = DataCore.GetCore().GetComponent<InteractionSystem>();
			if (component.Recording)
			{
				try
				{
					return float.Parse(InteractionSystem.ISys.CacheGet(this));
				}
				catch
				{
					return 0f;
				}
			}
		}
		if (Changed || float.IsNaN(FloatValue))
		{
			try
			{
				return float.Parse(Value);
			}
			catch
			{
				return 0f;
			}
		}
		return FloatValue;
	}

	public void SetValue(object o)
	{
		// Dispatches on the runtime type name. Floats, ints and longs update both Value and the
		// float cache; anything else is stored as its ToString text.
		switch (o.GetType().Name)
		{
		case "Single":
			Changed = false;
			// Floats within 0.01 of the current value are ignored, e.g. setting 2.005 over 2
			// changes nothing and sends no notification.
			if (!(Mathf.Abs((float)o - AsFloat) < 0.01f))
			{
				FloatValue = (float)o;
				Value = FloatValue.ToString();
				Notify();
			}
			break;
		// Int32 and Int64 writes notify even when the number is unchanged.
		case "Int32":
			Changed = false;
			FloatValue = (int)o;
			Value = o.ToString();
			Notify();
			break;
		case "Int64":
			Changed = false;
			FloatValue = (long)o;
			Value = FloatValue.ToString();
			Notify();
			break;
		default:
		{
			string text = o.ToString();
			if (text != Value)
			{
				// Text writes set Changed so that the next AsFloat parses the new text.
				Changed = true;
				Value = text;
				Notify();
			}
			break;
		}
		}
	}

	public void SetNumeric(float f, bool NewData = true)
	{
		InteractionSystem iSys = InteractionSystem.ISys;
		// When a numeric cache exists, the new value is compared against it; otherwise its text
		// form is compared with Value.
		if (!float.IsNaN(FloatValue))
		{
			if (f != FloatValue)
			{
				Changed = true;
				Value = f.ToString();
				FloatValue = f;
				Notify();
			}
		}
		else if (f.ToString() != Value)
		{
			Changed = true;
			Value = f.ToString();
			FloatValue = f;
			Notify();
		}
	}

	public void Set(string V, bool NewData = true)
	{
		InteractionSystem iSys = InteractionSystem.ISys;
		// While recording, the new value goes into the system's cache and not into Value. Readers
		// are notified only when it differs from both Value and the cached value.
		if (iSys.Recording)
		{
			if (V != Value)
			{
				Changed = true;
				if (V != Get(true))
				{
					iSys.CacheSet(this, V, NewData);
					Notify();
				}
			}
			return;
		}
		// During preload the value is also written to the cache, in addition to Value below.
		if (iSys.Preload > 0f && !iSys.Recording)
		{
			iSys.CacheSet(this, V, NewData);
		}
		if (V != Value)
		{
			Changed = true;
			Value = V;
			Notify();
		}
	}

	/// <summary>
	/// Applies a value taken from the cache directly, without writing to the cache again.
	/// </summary>
	public void SetFromCache(string V)
	{
		if (V != Value)
		{
			Changed = true;
			Value = V;
			Notify();
		}
	}

	private void Notify()
	{
		// The value "^" suppresses notification.
		if (Value == "^")
		{
			return;
		}
		// Walks the list backward so that RemoveAt on a dead user does not skip the next entry.
		for (int num = Users.Count - 1; num >= 0; num--)
		{
			try
			{
				SharedPropertyUse sharedPropertyUse = Users[num];
				// Only reader entries are called; writer and condition entries just record the
				// link.
				if (sharedPropertyUse.Use != SharedPropertyUse.UseType.reader)
				{
					continue;
				}
				MonoBehaviour monoBehaviour = (MonoBehaviour)sharedPropertyUse.User;
				try
				{
					// Readers on inactive objects are skipped unless they subscribed with
					// EvenWhenDisabled. A failure during this check drops the entry.
					if (!sharedPropertyUse.EvenWhenDisabled && !monoBehaviour.gameObject.activeInHierarchy)
					{
						continue;
					}
				}
				catch
				{
					Users.RemoveAt(num);
					continue;
				}
				try
				{
					sharedPropertyUse.User.PropertyUpdated();
					continue;
				}
				catch (MissingReferenceException)
				{
					Users.RemoveAt(num);
					continue;
				}
				catch (Exception ex)
				{
					Debug.LogError("Exception When Notifying Object - " + ex.Message + " / " + ex.StackTrace);
					continue;
				}
			}
			catch (MissingReferenceException)
			{
				Users.RemoveAt(num);
			}
			catch (Exception ex2)
			{
				Debug.LogError("Failed to Notify Object - " + ex2.Message + " / " + ex2.StackTrace);
			}
		}
	}

	public void ForceNotify()
	{
		Notify();
	}

	public void Connect(GameObject P)
	{
		Users.Add(new SharedPropertyUse(P, SharedPropertyUse.UseType.writer));
	}

	public void Link(GameObject P)
	{
		Users.Add(new SharedPropertyUse(P, SharedPropertyUse.UseType.condition));
	}

	public void Depend(GameObject G, ISharedPropertyUser P)
	{
		Users.Add(new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader));
	}

	public void DependAlways(GameObject G, ISharedPropertyUser P)
	{
		Users.Add(new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader)
		{
			EvenWhenDisabled = true
		});
	}

	/// <summary>
	/// Removes only the first entry for this user.
	/// </summary>
	public void Unsubscribe(ISharedPropertyUser P)
	{
		for (int i = 0; i < Users.Count; i++)
		{
			if (Users[i].User == P)
			{
				Users.RemoveAt(i);
				break;
			}
		}
	}

	public void Unsubscribe(GameObject P)
	{
		for (int i = 0; i < Users.Count; i++)
		{
			if (Users[i].Obj == P)
			{
				Users.RemoveAt(i);
				break;
			}
		}
	}
}
