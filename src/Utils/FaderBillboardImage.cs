/*
 * Places a billboard relative to a followed transform, fades it by how squarely the main camera
 * faces it, and shows an icon chosen by the integer value of a shared variable. Update binds the
 * variable and its icon table on the first frame with a property name, then repositions and fades
 * the billboard. PropertyUpdated swaps the icon texture when the value changes.
 */
using UnityEngine;

public class FaderBillboardImage : MonoBehaviour, ISharedPropertyUser
{
	public string PropertyName = string.Empty;
	public string Title = string.Empty;
	public MeshRenderer BG;
	public MeshRenderer Img;
	public Transform Follow;
	public Vector3 Offset = new Vector3(1.0f, 0.0f, 0.0f);
	public Vector3 FacingDirection = new Vector3(1.0f, 0.0f, 0.0f);
	public Vector3 MaintainUpVector = new Vector3(0.0f, 1.0f, 0.0f);
	public Color Colour = Color.white;
	float LastPerc = 0.0f;
	[HideInInspector]
	public IconLookupTable Tbl;
	SharedVariable V;
	float Amount = 0.0f;
	int lastluv = int.MinValue;

	void Start ()
	{
		if (Follow != null)
		{
		}
		
		//swap axis
		float T = 0.0f;
		// Swaps x and z of FacingDirection and Offset once, so the inspector values are read with
		// those axes exchanged.
		T = FacingDirection.z;
		FacingDirection.z = FacingDirection.x;
		FacingDirection.x = T;
		T = Offset.z;
		Offset.z = Offset.x;
		Offset.x = T;


		
		float Perc = 0.0f;
		
		BG.material.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, Perc * 0.5f));
		Img.material.renderQueue += 1; // stop it fighting the BG for draw time with the scanner zone
		Img.material.SetColor("_TintColor", new Color(Colour.r, Colour.g, Colour.b, Perc * 0.5f * Colour.a));
	}
	
	void Update ()
	{
		if (V == null && PropertyName != string.Empty)
		{
			V = InteractionSystem.Depend(gameObject, this, PropertyName);

			// lookup ICON
			string PropName = PropertyName;
			// Only the text after the first dot names the display mode, so "Group.Level" looks up
			// "Level"; if several modes match, the last one wins.
			int i = PropName.IndexOf('.');
			if (i != -1)
			{
				PropName = PropName.Substring(i + 1);
			}
			DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

			foreach (DisplayModeInfo DMI in DMB.DisplayModes)
			{
				if (DMI.Name == PropName)
				{
					Tbl = DMI.IconLookup;
				}
			}
		}


		if (Follow != null)
		{
			Vector3 Facing = Follow.transform.TransformVector(FacingDirection);
			// The facing vector is divided by the followed object's scale to undo that scale in
			// the billboard's distance from it.
			transform.position = Follow.transform.position + Vector3.Scale(Follow.transform.TransformVector(FacingDirection), new Vector3(1.0f / Follow.transform.lossyScale.x, 1.0f / Follow.transform.lossyScale.y, 1.0f / Follow.transform.lossyScale.z));
			transform.position += (Offset - FacingDirection);
			// Two cross products give an up vector perpendicular to Facing that stays in the plane
			// of MaintainUpVector.
			Vector3 P = Vector3.Cross(Facing, MaintainUpVector);
			Vector3 U = Vector3.Cross(P, Facing);
			transform.rotation = Quaternion.LookRotation(Facing, U);
		}

		// Angle is 0 when the camera looks straight into the billboard's face.
		float Angle = 180.0f - (Mathf.Acos(Vector3.Dot(Camera.main.transform.forward, transform.forward)) * Mathf.Rad2Deg);

		float Perc = 1.0f;

		if (Angle > 10.0f)
		{
			// Full opacity up to 10 degrees, fading linearly to 0 at 30; e.g. 20 degrees gives
			// 0.5, a background alpha of 0.25.
			Perc = 1.0f - ((Angle - 10) / 20.0f);
		}

		if (Perc > 0.0f)
		{
			if (Perc != LastPerc)
			{
				LastPerc = Perc;
				BG.material.SetColor("_TintColor", new Color(0.0f, 0.0f, 0.0f, Perc * 0.5f));
				Img.material.SetColor("_TintColor", new Color(Colour.r, Colour.g, Colour.b, Perc * 0.5f * Colour.a));
			}
		}
		if (Perc <= 0.0f)
		{
			if (BG.enabled == true)
			{
				BG.enabled = false;
				Img.enabled = false;
			}
			return;
		}

		if (BG.enabled == false)
		{
			BG.enabled = true;
			Img.enabled = true;
		}
	}

	public void PropertyUpdated ()
	{
		if (Tbl == null)
		{
			return;
		}
		float val = V.AsFloat;

		if (float.IsInfinity(val) == false)
		{
			// Truncates toward zero, so 2.7 selects icon 2; lastluv starts at int.MinValue so the
			// first finite value always loads a texture.
			int vali = (int)val;

			if (vali != lastluv)
			{
				lastluv = vali;
				// Get Icon
				Texture2D Tx = (Texture2D)Tbl.GetTexture(vali);
				Img.material.SetTexture("_MainTex", Tx);
			}
		}
	}

}
