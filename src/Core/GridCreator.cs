using System.Collections.Generic;
using UnityEngine;
using System;

public class GridLocation : MonoBehaviour, IVirtualProperty
{
	public GridCreator GC;
	public string Units = "m";
	public float Scale = 1f;
	public string Conversion = string.Empty;
	public string XAxisName = "Grid X";
	public string YAxisName = "Grid Y";

	/// <summary>
	/// Gives the perpendicular ground-plane distance from the point to the ray's line. The
	/// direction must be unit length and flat. For a ray along +X through the origin, point (3,5,4)
	/// gives 4.
	/// </summary>
	static float DistanceToLine(Ray ray, Vector3 point)
	{
		return Vector3.Cross(ray.direction, Vector3.ProjectOnPlane(point - ray.origin, Vector3.up)).magnitude;
	}

	/// <summary>
	/// Converts UTM to degrees. The zone's last character is dropped, so "55H" becomes zone 55 with
	/// central meridian 55*6-183 = 147.
	/// </summary>
	public static void ToLatLon(double utmX, double utmY, string utmZone, bool NHemisphere,  out double latitude, out double longitude)
	{
		bool isNorthHemisphere = NHemisphere;
		
		double diflat = -0.00066286966871111111111111111111111;
		double diflon = -0.00038680605779999999999999999999999;
		
		var zone = int.Parse(utmZone.Remove(utmZone.Length - 1));

		double RED = 6378137; //Radio ecuatorial de la tierra
		double RPO = 6356752.314245; //Radio polar de la tierra
		var c_e1 = Math.Pow((Math.Pow(RED,2) - Math.Pow(RPO,2)),0.5) / RPO;
		var cppapx = Math.Pow(c_e1, 2);
		var c_c = Math.Pow(RED,2) / RPO;
		var xn = utmX - 500000; //Coordenada X en el huso UTM sin el offset de 500000 m
		// Southern northings carry a 10,000,000 m false origin, which is removed here.
		var yn = isNorthHemisphere ? utmY : utmY - 10000000; //Coordenada Y en el huso UTM sin el offset de 10000000 m
		var gradosmeridiancentral = ((zone * 6.0) - 183.0); 
		var h = yn / (RED * 0.9996); //phi1p
		var ny = (c_c / Math.Pow(1 + (cppapx * Math.Pow(Math.Cos(h), 2)),0.5)) * 0.9996;//v
		var Ax = xn / ny;//a
		var seno2phi1p = Math.Sin(2 * h); 
		var coseno2phip1 = seno2phi1p * Math.Pow((Math.Cos(h)),2); 
		var baPHIp = h + (seno2phi1p / 2.0);
		var baPHIp2 = ((3 * baPHIp) + coseno2phip1) / 4.0;
		var baPHIp4 = ((5 * baPHIp2) + Math.Pow(coseno2phip1 * (Math.Cos(h)),2)) / 3.0;
		var mu = (3.0 / 4.0) * cppapx;
		double m1 = (5.0 / 3.0) * Math.Pow(mu,2);
		double m2 = (35.0 / 27.0) * Math.Pow(mu,3);

		var Ahj = 0.9996 * c_c * (h - mu * baPHIp + m1 * baPHIp2 - m2 * baPHIp4);
		var Bhj = (yn - Ahj) / ny;//bab
		var hj = ((cppapx * Math.Pow(Ax, 2)) / 2.0) * Math.Pow((Math.Cos(h)), 2); //hj
		var uj = Ax * (1 - (hj / 3.0));//uj
		var nj = (Bhj * (1 - hj)) + h;//nj
		var fj = (Math.Exp(uj) - Math.Exp(-uj)) / 2.0;
		var lj = Math.Atan(fj / (Math.Cos(nj)));//lj
		var jj = Math.Atan(Math.Cos(lj) * Math.Tan(nj));//jj

		// diflon and diflat are fixed shifts added after conversion.
		longitude = lj * (180 / Math.PI) + gradosmeridiancentral + diflon;
		latitude = (h + (1 + cppapx * Math.Pow(Math.Cos(h), 2) - 1.5 * cppapx * Math.Sin(h) * Math.Cos(h) * (jj - h)) * (jj - h)) * (180/Math.PI) + diflat;
	}
	
	// This is the magic that creates all of these custom properties, cool, huh?
	public VProp[] GetVProperty(GameObject G, int ID)
	{
		VProp[] Stuffs = new VProp[2];
		Stuffs[0] = new VProp();
		Stuffs[0].Name = XAxisName;
		Stuffs[1] = new VProp();
		Stuffs[1].Name = YAxisName;

		Ray ray = new Ray(new Vector3(GC.Corner.x, 0, GC.Corner.y), (new Vector3(GC.XAxisPoint.x, 0, GC.XAxisPoint.y) - new Vector3(GC.Corner.x, 0, GC.Corner.y)).normalized);
		float XDis = DistanceToLine(ray, G.transform.position);

		ray = new Ray(new Vector3(GC.Corner.x, 0, GC.Corner.y), (new Vector3(GC.YAxisPoint.x, 0, GC.YAxisPoint.y) - new Vector3(GC.Corner.x, 0, GC.Corner.y)).normalized);
		float YDis = DistanceToLine(ray, G.transform.position);

		Debug.Log("Distance Between X-Axis Line & " + G.transform.name + " = " + XDis);
		// N1 gives one decimal place with the current culture's separators, so 12.34 becomes
		// "12.3m".
		Stuffs[0].Value = (YDis * Scale).ToString("N1") + Units;
		Stuffs[1].Value = (XDis * Scale).ToString("N1") + Units;
		return Stuffs;
	}
}

public class VProp
{
	public string Name;
	public string Value;
}

// Site grid overlay: lines every LineEvery grid units from Corner along the X and Y axis points.
// Corner.x/.y and the axis points are ground-plane (x, z) positions, Corner.z the height (or AnchorZ's).
// Scale is grid units per world unit (as GridLocation reads it).
public class GridCreator : MonoBehaviour
{
	public Vector3 Corner;
	public Vector2 XAxisPoint;
	public Vector2 YAxisPoint;
	public float LineEvery = 10f;
	public float Scale = 1f;
	public GameObject AnchorZ;
	public Material LineMaterial;

	private GameObject Lines;
	private string Built = string.Empty;

	/// <summary>
	/// Height is re-read every frame, so moving AnchorZ also triggers a rebuild.
	/// </summary>
	void Update()
	{
		float Height = AnchorZ != null ? AnchorZ.transform.position.y : Corner.z;
		string Key = Corner + "|" + XAxisPoint + "|" + YAxisPoint + "|" + LineEvery + "|" + Scale + "|" + Height;
		// The key covers every input, so the mesh is rebuilt only when one of them changes.
		if (Key != Built)
		{
			Built = Key;
			Rebuild(Height);
		}
	}

	void Rebuild(float Height)
	{
		// The child object and its material are made once and reused by later rebuilds.
		if (Lines == null)
		{
			Lines = new GameObject("Grid Lines");
			Lines.transform.SetParent(transform, false);
			Lines.layer = gameObject.layer;
			Lines.AddComponent<MeshFilter>();
			MeshRenderer MR = Lines.AddComponent<MeshRenderer>();
			MR.material = LineMaterial != null ? LineMaterial : new Material(Shader.Find("Unlit/Color"));
		}

		Vector3 Origin = new Vector3(Corner.x, Height, Corner.y);
		Vector3 XEnd = new Vector3(XAxisPoint.x, Height, XAxisPoint.y);
		Vector3 YEnd = new Vector3(YAxisPoint.x, Height, YAxisPoint.y);
		Vector3 XDir = XEnd - Origin;
		Vector3 YDir = YEnd - Origin;

		List<Vector3> Verts = new List<Vector3>();
		List<int> Idx = new List<int>();
		// Step is in world units, and Scale 0 is treated as 1. LineEvery 10 with Scale 2 gives a
		// line every 5 units.
		float Step = (Scale != 0 ? LineEvery / Scale : LineEvery);
		// A zero-length axis or a non-positive step leaves the mesh empty, which clears any old
		// lines.
		if (Step > 0 && XDir.magnitude > 0 && YDir.magnitude > 0)
		{
			// lines across X (one every step along Y) and across Y (one every step along X)
			for (float d = 0; d <= YDir.magnitude + 0.001f; d += Step)
			{
				Vector3 A = Origin + YDir.normalized * d;
				// Vertices are stored in local space because the mesh lives under this transform
				// at zero offset.
				Idx.Add(Verts.Count); Verts.Add(transform.InverseTransformPoint(A));
				Idx.Add(Verts.Count); Verts.Add(transform.InverseTransformPoint(A + XDir));
			}
			for (float d = 0; d <= XDir.magnitude + 0.001f; d += Step)
			{
				Vector3 A = Origin + XDir.normalized * d;
				Idx.Add(Verts.Count); Verts.Add(transform.InverseTransformPoint(A));
				Idx.Add(Verts.Count); Verts.Add(transform.InverseTransformPoint(A + YDir));
			}
		}

		Mesh M = new Mesh();
		M.name = "Grid";
		M.vertices = Verts.ToArray();
		M.SetIndices(Idx.ToArray(), MeshTopology.Lines, 0);
		Lines.GetComponent<MeshFilter>().mesh = M;
		Lines.transform.localPosition = Vector3.zero;
	}
}
