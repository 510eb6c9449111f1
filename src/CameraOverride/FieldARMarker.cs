/*
 * At Start, registers marker LabelID with the shared marker tracker for this object's parent,
 * taking the name and description from the parent's Identity when it has one, otherwise the
 * parent's object name and an empty description.
 */
using UnityEngine;

public class FieldARMarker : MonoBehaviour
{
	public int LabelID = 3;
	
    // Use this for initialization
    void  Start ()
	{
		UnifiedMarkerTracking.MarkerInfo Info = new UnifiedMarkerTracking.MarkerInfo();
		
		Info.ID = LabelID;
		
		Identity Ident = transform.parent.gameObject.GetComponent<Identity>();
		
		if (Ident!=null)
		{
			Info.Name = Ident.Name;
			Info.Desc = Ident.Description;
		}
		else 
		{
			Info.Name = transform.parent.gameObject.name;
			Info.Desc = string.Empty;
		}
		
		Info.Target = transform.parent.gameObject;
		Info.Marker = gameObject;
		
		UnifiedMarkerTracking.Register(Info);
	}
}
