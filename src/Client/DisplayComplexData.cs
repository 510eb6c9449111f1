/*
 * Abstract base for components that show a ranged data property; subclasses supply the update,
 * range, activation and response-texture behaviour, while the base formats the Minimum and Maximum
 * bounds through Format.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class DisplayComplexData : MonoBehaviour {

    public List<string> PropertiesAvailable = new List<string>();
    [HideInInspector]
    public float ViewMinimum;
    [HideInInspector]
    public float ViewMaximum;
    [HideInInspector]
    public float InternalMin;
    [HideInInspector]
    public float InternalMax;
    public float Minimum = 0f;
    public float Maximum = 100f;
    public string Format = "{0} Deg C";
	public abstract void UpdateRequired();
    public abstract Vector2 GetRange();
    public abstract void Activate();
    public abstract void Deactivate();
    public abstract void SetResponseTexture(Texture2D Tex);
    public string MinimumAsString()
    {
        // Rounds to a whole number before inserting it into Format, so 21.6 gives "22 Deg C".
        return string.Format(Format, string.Format("{0:0}",Minimum));
    }
    public string MaximumAsString()
    {
        return string.Format(Format, string.Format("{0:0}", Maximum));
    }
    
}
