/*
 * Colours an Image from a lookup table keyed by a shared variable's value; Start subscribes to the
 * variable and applies the current value at once, and OnDestroy unsubscribes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorLookup : MonoBehaviour, ISharedPropertyUser
{
	public DisplayModeBase DMB;
	public ColourLookupTable Tab;
	public SharedVariable Var;
	public string PropertyName = string.Empty;
	public Image Circle;
	public float DelayTime;
	public float MaxDelayTime = 1.0f;
	
	
    public void PropertyUpdated()
    {
		Color col = new Color(1,1,1,0.5f);
		
		try
		{
			float Level = Var.AsFloat;
			if (!float.IsNaN(Level)) 
			{
				// Level is truncated toward zero, so 2.9 reads entry 2; NaN or any exception
				// leaves the half-transparent white default.
				col = Tab.Get((int)Level);
			}
		}
		catch{}
		
		Circle.color = col;
    }
	
    // Use this for initialization
    void Start ()
	{
		Var.DependAlways(this.gameObject, this);
		PropertyUpdated();
	}

	void  OnDestroy ()
	{
		Var.Unsubscribe(this.gameObject);
	}
}
