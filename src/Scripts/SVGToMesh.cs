/*
 * Reads SVG markup and builds one flat Unity mesh on the XZ plane from the line, ellipse, polyline
 * and path elements directly under a root svg element, and adds a child TextMesh object for each
 * text element. SVGToMesh.Start reads the file at FileName, passes its text and its own GameObject
 * to SVGMesh.FromText, and then sets Mat on the MeshRenderer that FromText made sure exists.
 * FromText gathers vertices, per-vertex colours and triangle indices for all elements in three
 * shared lists. Each element therefore notes the vertex count before adding points and offsets its
 * indices by it. Filled ellipses and paths are split into triangles by Triangulator, which clips
 * ears from a 2D polygon.
 */
using System.IO;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

public class SVGMesh
{
	public Material TextMaterial;

	/// <summary>
	/// Reads "none" and "transparent" as fully transparent white, and "rgba(r,g,b,a)" as integer
	/// 0–255 channels plus a float alpha. A grey whose channel falls in [0.2,0.27) becomes white
	/// with the same alpha: for rgba(60,60,60,0.5), 60/255≈0.235 gives (1,1,1,0.5). A parse error
	/// inside rgba gives white, and any other format gives opaque black.
	/// </summary>
	public Color ParseColour(string S)
	{
		if (S=="none")
			return new Color(1,1,1,0.0f);
		if (S=="transparent")
			return new Color(1,1,1,0.0f);
		try
		{
			if (S.Length>6 && S.Substring(0,5)=="rgba(")
			{
				string PP = S.Substring(5).Trim();
				// Drops the closing parenthesis so the last split field parses as the alpha value,
				// e.g. "1,2,3,0.5".
				if (PP[PP.Length-1]==')')
					PP = PP.Substring(0,PP.Length-1);
				string[] RR = PP.Split(',');
				Color CC = new Color(int.Parse(RR[0])/255.0f,int.Parse(RR[1])/255.0f,int.Parse(RR[2])/255.0f,float.Parse(RR[3]));			
				if ((CC.r==CC.g)&&(CC.r==CC.b) && ((CC.r>=0.2) && (CC.r<0.27)))
					return new Color(1,1,1,CC.a);
				return CC;
			}			
		} catch { return Color.white; }
		return new Color(0,0,0);	//Can't parse live with it.
	}

	/// <summary>
	/// Builds the mesh from the SVG text in one pass over the elements, then puts it on G's
	/// MeshFilter, adding MeshFilter and MeshRenderer to G when they are absent.
	/// </summary>
	public bool FromText(GameObject G, string Txt)
	{
		XmlDocument D = new XmlDocument();
		// With no resolver, loading does not fetch external resources such as DTDs.
		D.XmlResolver = null;
		D.LoadXml(Txt);
	
		List<Vector3> Points = new List<Vector3>();
		List<int> Indexes = new List<int>();
		List<Color> Colours = new List<Color>();

		foreach (XmlNode A in D.ChildNodes)
		{
			//SVG Test File
			if (A.Name=="svg")
			{
				foreach (XmlNode B in A.ChildNodes)
				{
					// Half the strip width: the offset vectors below are scaled by it, so lines
					// come out 2*LineScale wide.
					float LineScale = 1.0f;
					Color LineColour = new Color(1,1,1,1);
					Color FillColour = new Color(1,1,1,0);
					
					// Collects attributes and then the declarations in style. A style entry
					// overwrites an attribute with the same name.
					Dictionary<string,string> Pp = new Dictionary<string, string>();
					if (B.Attributes!=null)
						foreach (XmlNode C in B.Attributes)
						{
							Pp.Add(C.Name,C.Value);
						}
					if (Pp.ContainsKey("style"))
					{
						string[] AA = Pp["style"].Split(';');
						foreach (string Z in AA)
						{
							// Only the text between the first and second colon is kept as the
							// value.
							string[] ZZ = Z.Trim().Split(':');
							if (ZZ.Length>1)
								Pp[ZZ[0].Trim()] = ZZ[1].Trim();
						}
					}

					if (Pp.ContainsKey("fill"))
						FillColour = ParseColour(Pp["fill"]);
					if (Pp.ContainsKey("stroke"))
						LineColour = ParseColour(Pp["stroke"]);



					//LINE OBJECT  (For Roads)
					if (B.Name=="line")
					{
						float Height = 0;
						Color LC = LineColour;
                        // Turns the segment into a quad of four vertices at height 0 with
                        // triangles (0,1,2) and (1,3,2). For P1(0,0), P2(10,0): X=(-10,0),
                        // N=(0,-10) normalises to (0,-1), giving corners
                        // (0,-1),(0,1),(10,-1),(10,1) in x,z.
                        Vector2 P1; P1.x = float.Parse(Pp["x1"]); P1.y = float.Parse(Pp["y1"]);
						Vector2 P2; P2.x = float.Parse(Pp["x2"]); P2.y = float.Parse(Pp["y2"]);
						
						Vector2 X;
						X.x = P1.x - P2.x;
						X.y = P1.y - P2.y;
						
						Vector2 N;
						N.x = -X.y;
						N.y = X.x;
						N.Normalize();
						N *= LineScale;

						var I = Points.Count;
						Points.Add(new Vector3(P1.x+N.x,Height,P1.y+N.y)); Colours.Add(LC);
						Points.Add(new Vector3(P1.x-N.x,Height,P1.y-N.y)); Colours.Add(LC);

						Points.Add(new Vector3(P2.x+N.x,Height,P2.y+N.y)); Colours.Add(LC);
						Points.Add(new Vector3(P2.x-N.x,Height,P2.y-N.y)); Colours.Add(LC);
															
						Indexes.Add(I+0);
						Indexes.Add(I+1);
						Indexes.Add(I+2);
						
						Indexes.Add(I+1);
						Indexes.Add(I+3);
						Indexes.Add(I+2);
					}
					
					//ELLIPSE  (For Roundabouts)
					if (B.Name=="ellipse")
					{
						var LC2 = LineColour;
						bool OnlyLineColour = false;
						// When the stroke is transparent, the fill colour is used and only the
						// outer ring of points is emitted, to be filled instead of drawn as a
						// ring.
						if (LC2.a==0) {OnlyLineColour = true; LC2 = FillColour;}

						Vector2 C; C.x = float.Parse(Pp["cx"]); C.y = float.Parse(Pp["cy"]);
						Vector2 Radii; Radii.x = float.Parse(Pp["rx"]); Radii.y = float.Parse(Pp["ry"]);
						
						string Transforms = string.Empty;
						var TT = B.Attributes.GetNamedItem("transform");
						if (TT!=null) Transforms = TT.Value;
						
						//Rotate
						float Rotations = 0.0f;
						// Takes the first number after "rotate(", ending at a comma or ')', so
						// "rotate(30,5,5)" yields 30 and ignores the centre. A failed parse leaves
						// 0.
						int IDc = Transforms.IndexOf("rotate(");
						if (IDc!=-1)
						{
							int IDc2 = Transforms.IndexOf("(",IDc);
							int IDc3 = Transforms.IndexOf(")",IDc2);
							int IDcc = Transforms.IndexOf(",",IDc2);
							if (IDcc!=-1 && (IDc3==-1 || IDcc<IDc3)) IDc3 = IDcc;
							
							IDc2++;
							string SSx = Transforms.Substring(IDc2,IDc3-IDc2);
							
							try
							{
								Rotations = -float.Parse(SSx);
							} catch {}
						}
											
						//Create Points
						int I2 = Points.Count;
						Vector3 Zt = new Vector3(C.x,0,C.y);
												
						List<Vector2> VXZ = new List<Vector2>();
						
						// 18 degrees per step; the loop runs for Rot = 0, 18, …, 342, giving 20
						// samples.
						float Density = 360.0f / 20.0f;	//Angle of Deviation per Section (for Approximation)
												
						for (float Rot=0.0f;Rot<359.0f;Rot+=Density)
						{
							// Rotates the unit point (1,0,0) by Rot, scales x by rx and z by ry,
							// rotates by the transform angle, and then moves it to the centre.
							Matrix4x4 PTRS = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0.0f,Rotations,0.0f), Vector3.one) * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Radii.x,1.0f,Radii.y)) * Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0.0f,Rot,0.0f), Vector3.one);
							Vector3 XXZ = PTRS.MultiplyPoint(new Vector3(1.0f,0,0)) + Zt;
														
							Points.Add(XXZ);
							Colours.Add(LC2);

							if (!OnlyLineColour)
							{
									// Inner point at 75% of the radius, so outer and inner points
									// interleave: outer at even and inner at odd offsets from I2.
									XXZ = PTRS.MultiplyPoint(new Vector3(0.75f,0,0)) + Zt;
									Points.Add(XXZ);
									Colours.Add(LC2);
							}

							VXZ.Add(new Vector2(XXZ.x,XXZ.z));
						}

						if (LineColour.a!=0)
						{
							// Joins each outer/inner pair to the next pair with two triangles.
							// With 40 vertices this loop makes 19 quads, and the lines after it
							// add the 20th quad that wraps back to the first pair.
							for (int I=I2;I<Points.Count-2;I+=2)
							{
								Indexes.Add(I);
								Indexes.Add(I+1);
								Indexes.Add(I+2);

								Indexes.Add(I+1);
								Indexes.Add(I+3);
								Indexes.Add(I+2);
							}
							
							int Ixx = Points.Count-2;
							Indexes.Add(Ixx);
							Indexes.Add(Ixx+1);
							Indexes.Add(I2);
									
							Indexes.Add(Ixx+1);
							Indexes.Add(I2+1);
							Indexes.Add(I2);
						}
						else
						{
							// Only one point per sample was added here, so VXZ matches the new
							// vertices one to one and the triangulator's indices need only the I2
							// offset.
							Triangulator td = new Triangulator(VXZ.ToArray());
							int [] ValR = td.Triangulate();
							foreach (int ZQ in ValR)
							{
								Indexes.Add(I2 + ZQ);
							}
						}
					}
					
					//POLYLINE (For Roads with BandWidths)
					if (B.Name=="polyline")
					{
						Color LC2 = LineColour;
						var Open = true;
						// Points are space-separated "x,y" tokens. The line counts as closed when
						// the first and last tokens are the same string.
						var VV = Pp["points"].Split(new char[]{' '}, System.StringSplitOptions.RemoveEmptyEntries);
	
						List<Vector2> XYL = new List<Vector2>();
	
						int CN = VV.Length;
						
						if (VV[0]==VV[CN-1]) Open = false;
						
						for (int I=1;I<CN;I++)
						{
							var H1 = VV[I-1].Split(',');
							var H2 = VV[I].Split(',');
							var PP3 = H2;
							// PP3 is the point after P2; for a closed line's final point it is
							// VV[1], because VV[CN-1] repeats VV[0].
							if (I!=CN-1) PP3 = VV[I+1].Split(',');
							else if (!Open) PP3 = VV[1].Split(',');

							Vector2 P1; P1.x = float.Parse(H1[0]); P1.y = float.Parse(H1[1]);
							Vector2 P2; P2.x = float.Parse(H2[0]); P2.y = float.Parse(H2[1]);
	
							Vector2 X;
							X.x = P1.x - P2.x;
							X.y = P1.y - P2.y;
						
							Vector2 N;
							N.x = -X.y;
							N.y = X.x;
							N.Normalize();
							N *= LineScale;
													
							// The first segment also emits the starting pair, P1 offset to both
							// sides by N.
							if (I==1)
							{
								Vector3 Vv = new Vector3();
								Vv.x = P1.x-N.x;
								Vv.y = P1.y-N.y;
								XYL.Add(Vv);
							
								Vv.x = P1.x+N.x;
								Vv.y = P1.y+N.y;
								XYL.Add(Vv);
							}

							// Offsets P2 along the unit perpendicular of the corner bisector, the
							// normalised sum of the incoming and outgoing directions. At the open
							// end PP3 equals P2, so T1 normalises to zero and the bisector is just
							// the last segment's direction.
							if ((I<CN-1) | Open)
							{
								Vector2 T1;
								T1.x = float.Parse(PP3[0]) - P2.x;
								T1.y = float.Parse(PP3[1]) - P2.y;
								Vector2 T2;
								T2.x = P2.x - P1.x;
								T2.y = P2.y - P1.y;
								
								T1.Normalize();
								T2.Normalize();
								
								Vector2 TN;
								TN.x = T1.x + T2.x;
								TN.y = T1.y + T2.y;
								TN.Normalize();
							
								//Get perpendicular
								T1.x = -TN.y;
								T1.y = TN.x;
								
								float Length = Vector2.Dot(T1,N);
								if (Length==0) Length = 1.0f;
								float RealLength = LineScale / Length;
								
								var T5 = new Vector2();
								T5.x = P2.x - T1.x;
								T5.y = P2.y - T1.y;
								
								XYL.Add(T5);
								
								T5.x = P2.x + T1.x;
								T5.y = P2.y + T1.y;
								
								XYL.Add(T5);
							}
							else
							{
								// The closing point of a closed line is offset along the last
								// segment's normal instead.
								Vector2 VVB = new Vector2();
								
								VVB[0] = P2.x - N.x;
								VVB[1] = P2.y - N.y;

								XYL.Add(VVB);

								VVB[0] = P2.x + N.x;
								VVB[1] = P2.y + N.y;
								XYL.Add(VVB);
							}
						}

						CN = XYL.Count;
						// Each pair in XYL becomes two vertices. Every pair after the first forms
						// a quad with the previous pair, whose first vertex is at IdX.
						for (int I=0;I<CN;I+=2)
						{
							Vector2 V1 = XYL[I];
							Vector2 V2 = XYL[I+1];
	
							float Height = 0;
							int		IdX = Points.Count-2;

							Points.Add(new Vector3(V1.x,Height,V1.y));
							Colours.Add(LC2);

							Points.Add(new Vector3(V2.x,Height,V2.y));
							Colours.Add(LC2);
		
							if (I==0) continue;
								
							//Check normal, now that theses points exists
							var VX = Points[IdX+1] - Points[IdX];
							var VY = Points[IdX+2] - Points[IdX];
							var VA = Vector3.Cross(VX,VY);
							
							// All vertices have y=0, so the cross product has only a y component.
							// Its sign picks the winding that keeps every triangle facing the same
							// way.
							if ((VA.x+VA.y+VA.z)<0)
							{
								Indexes.Add(IdX);
								Indexes.Add(IdX+2);
								Indexes.Add(IdX+1);

							}
							else
							{
								Indexes.Add(IdX);
								Indexes.Add(IdX+1);
								Indexes.Add(IdX+2);
							}

							VX = Points[IdX+2] - Points[IdX+1];
							VY = Points[IdX+3] - Points[IdX+1];
							VA = Vector3.Cross(VX,VY);
							
							if ((VA.x+VA.y+VA.z)<0)
							{
								Indexes.Add(IdX+1);
  							    Indexes.Add(IdX+3);
							    Indexes.Add(IdX+2);
							}
							else
							{
							    Indexes.Add(IdX+1);
							    Indexes.Add(IdX+2);
							    Indexes.Add(IdX+3);
							}
							
						}
					}
					
					
					//PATH  (For Roundabouts)
					if (B.Name=="path")
					{

						//This is messy : Will only create a Filled Face
						var FC = LineColour;
						// Only filled paths make geometry; an unfilled path is logged and skipped.
						if (FillColour.a==0)
							Debug.Log("Unfilled Path");
						else
						{
							FC = FillColour;

							var Method = Pp["d"].Split(' ');
							List<Vector2> VXZ = new List<Vector2>();
							int Ln = Method.Length;
							int I2 = Points.Count;
							Vector2 PLast = Vector2.zero;
							for (int Ii=0;Ii<Ln;Ii++)
							{
								var XC = Method[Ii];
								if (XC==string.Empty) continue;
								Vector2 XZ = new Vector2();
								try
								{
									// Only M and L commands written as "Mx y" tokens are read,
									// with the command letter attached to x and y as the next
									// token. All other tokens are skipped.
									if ((XC[0]=='L') || (XC[0]=='M'))
									{
										XZ.x = float.Parse(XC.Substring(1));
										XZ.y = float.Parse(Method[Ii+1]);
										Ii++;
									}
									else
										continue;
								}
								catch
								{
									// On a parse failure, the following token is skipped too, as
									// it would have been the y value.
									Debug.Log("Error Parsing "+XC.Substring(1) + " and " +(Ii+1<Ln ? Method[Ii+1] : string.Empty));
									Ii++;
									continue;
								}
								// Consecutive duplicate points are dropped, and so is a final
								// point equal to the first, so the polygon is not closed twice.
								if ((PLast.x==XZ.x) && (PLast.y==XZ.y)) continue;	//Redundant...
								PLast = XZ;

								if ((Ii==Ln-1) && (XZ.x==VXZ[0].x) && (XZ.y==VXZ[0].y)) continue;	//Closed Shape Redundance
								
								VXZ.Add(XZ);
								Points.Add(new Vector3(XZ.x,0,XZ.y));
								Colours.Add(FC);
							}
							Triangulator tt = new Triangulator(VXZ.ToArray());
							int [] Val = tt.Triangulate();
							foreach (int Zx in Val)
							{
								Indexes.Add(I2 + Zx);
							}
						}
					}
					
					//TEXT OBJECT  (For Roundabouts)
					if (B.Name=="text")
					{
						// Default size 2. font-size is read from the attribute itself, and a value
						// that float.Parse rejects keeps the default.
						float Size = 2.0f;
						var Att = (B.Attributes.GetNamedItem("font-size"));
						try
						{
							if (Att!=null) Size = float.Parse(Att.Value);
						}
						catch {}
						
						string Transform = string.Empty;
						Att = B.Attributes.GetNamedItem("transform");
						if (Att!=null) Transform = Att.Value;
						
						//Rotate
						float Rotation = 0.0f;
						int IDc = Transform.IndexOf("rotate(");
						if (IDc!=-1)
						{
							int IDc2 = Transform.IndexOf("(",IDc);
							int IDc3 = Transform.IndexOf(")",IDc2);
							int IDcc = Transform.IndexOf(",",IDc2);
							if (IDcc!=-1 && (IDc3==-1 || IDcc<IDc3)) IDc3 = IDcc;
							
							IDc2++;
							string RotationText = Transform.Substring(IDc2,IDc3-IDc2);
							
							try
							{
								Rotation = float.Parse(RotationText);
							} catch {}
						}


						//Create the GameObject
						GameObject GX = new GameObject();
						GX.name = "SVG Text";
						GX.transform.parent = G.transform;
						// y is negated to match the z flip applied to the mesh vertices. The 90
						// degree X rotation lays the text flat, and the transform angle turns it
						// about Y.
						GX.transform.localPosition = new Vector3(float.Parse(B.Attributes["x"].Value),0,-float.Parse(B.Attributes["y"].Value));
						GX.transform.rotation = Quaternion.Euler(90.0f,Rotation,0);
						GX.transform.localScale = new Vector3(Size,Size,Size);
						
						string Anchor = "left";
						string Location = "baseline";
						
						if (Pp.ContainsKey("text-anchor")) Anchor = Pp["text-anchor"];
						if (Pp.ContainsKey("dominant-baseline")) Location = Pp["dominant-baseline"];
						
						// Builds a code from a baseline letter (b/t/m) followed by an anchor
						// letter (l/c/r). Codes not in the switch leave the TextMesh anchor
						// unchanged.
						var Lc= string.Empty;
						if (Location=="baseline") Lc = "b";
						if (Location=="hanging") Lc = "t";
						if (Location=="middle") Lc = "m";
						if (Anchor=="start" || Anchor=="left") Lc += "l";
						if (Anchor=="middle" || Anchor=="center") Lc += "c";
						if (Anchor=="end" || Anchor=="right") Lc += "r";
						
						TextMesh TM = GX.AddComponent<TextMesh>();
						switch(Lc)
						{
							case "tl": TM.anchor = TextAnchor.UpperLeft; break;
							case "tc": TM.anchor = TextAnchor.UpperCenter; break;
							case "tr": TM.anchor = TextAnchor.UpperRight; break;
							case "ml": TM.anchor = TextAnchor.MiddleLeft; break;
							case "mc": TM.anchor = TextAnchor.MiddleCenter; break;
							case "mr": TM.anchor = TextAnchor.MiddleRight; break;

							case "bl": TM.anchor = TextAnchor.LowerLeft; break;
							case "bc": TM.anchor = TextAnchor.LowerCenter; break;
							case "br": TM.anchor = TextAnchor.LowerRight; break;
						}
						
						string TXT = B.InnerText;
						
						//Deal with TSPANs?
						if (B.ChildNodes.Count>1)
						{
							TXT = string.Empty;
							foreach (XmlNode CN in B.ChildNodes)
							{
								if (CN.Name=="tspan")
								{
									if (TXT==string.Empty) TXT = CN.InnerText;
									else TXT = TXT + "\r\n" + CN.InnerText;
								};
							};
						}
						TM.text = TXT;
						TM.color = FillColour;
					}
				}
			}
		}
		MeshFilter FF = G.GetComponent<MeshFilter>();
        if (FF == null) FF = G.AddComponent<MeshFilter>();
        MeshRenderer FR = G.GetComponent<MeshRenderer>();

        if (FR==null) FR = G.AddComponent<MeshRenderer>();
		//Mesh

        for (int I = 0; I < Points.Count; I++)
        {
            var VV = Points[I];
            Points[I] = new Vector3(VV.x, VV.y, -VV.z);
        }

        Mesh M = new Mesh();
		M.name = "SVG-Based Mesh";
		M.SetVertices(Points);
		M.SetTriangles(Indexes.ToArray(),0);
		M.SetColors(Colours);
		
		// Every vertex lies in the y=0 plane, so all normals point straight up.
		var Ns = new List<Vector3>();
		for (int I=0;I<Points.Count;I++)
			Ns.Add(Vector3.up);
		M.SetNormals(Ns);
		M.RecalculateBounds();
		M.RecalculateTangents();
		
		FF.sharedMesh = M;
		return false;
	}
}

public class SVGToMesh : MonoBehaviour
{
	public Material Mat, TextMat;
	public string FileName = string.Empty;



	/// <summary>
	/// Reads FileName as a file path and builds the mesh on this GameObject. FromText guarantees
	/// the MeshRenderer that receives Mat.
	/// </summary>
	void Start()
	{
		var FIn = new StreamReader(FileName);

		var Content = FIn.ReadToEnd();

		SVGMesh M = new SVGMesh();
		M.TextMaterial = TextMat;
		var Res = M.FromText(this.gameObject,Content);
		
		var R = this.gameObject.GetComponent<MeshRenderer>();
		R.material = Mat;
	}

	void Update()
	{
	}
}

/// <summary>
/// Ear-clipping triangulator for a simple 2D polygon given as vertices in order. A polygon of n
/// points yields n-2 triangles, e.g. 6 indices for a square.
/// </summary>
public class Triangulator
{
	private List<Vector2> m_points = new List<Vector2>();
	
	public Triangulator (Vector2[] points) {
		m_points = new List<Vector2>(points);
	}
	
	/// <summary>
	/// V holds the indices of the vertices still remaining, in counter-clockwise order, and is
	/// reversed when the signed area is not positive. count limits the attempts: if 2*nv tries in a
	/// row find no ear, the triangles found so far are returned. Reversing the list at the end
	/// flips the winding of every output triangle.
	/// </summary>
	public int[] Triangulate() {		
		List<int> indices = new List<int>();
		
		int n = m_points.Count;
		if (n < 3)
			return indices.ToArray();
		
		int[] V = new int[n];
		if (Area() > 0) {
			for (int v = 0; v < n; v++)
				V[v] = v;
		}
		else {
			for (int v = 0; v < n; v++)
				V[v] = (n - 1) - v;
		}
		
		int nv = n;
		int count = 2 * nv;   
		
		int it = 0;
		int v2 = nv-1;
		while (nv > 2) {
			if ((count--) <= 0)
				return indices.ToArray();
			
			// v1, v2 and v3 are three consecutive entries of V with wraparound, and v2 moves
			// forward on each pass.
			int v1 = v2; if (nv <= v1) v1 = 0;     
			v2 = v1 + 1; if (nv <= v2) v2 = 0;     
			int v3 = v2 + 1; if (nv <= v3) v3 = 0; 
			
			if (Snip(v1,v2,v3,nv,V)) {
				int a = V[v1];
				int b = V[v2];
				int c = V[v3];
				indices.Add(a);
				indices.Add(b);
				indices.Add(c);
				it++;
				
				int s,t;
				// Removes the clipped ear tip by shifting the later entries down one place.
				for (s=v2, t=v2+1;t<nv;s++,t++) 
					V[s] = V[t];
				nv--;          

				count = 2 * nv;
			}
		}
		
		indices.Reverse();
		return indices.ToArray();
	}

	/// <summary>
	/// Shoelace formula: positive for counter-clockwise order. The unit square
	/// (0,0),(1,0),(1,1),(0,1) sums to 2 and returns 1.
	/// </summary>
	private float Area()
	{
		int n = m_points.Count;
		float A = 0.0f;
		
		for (int p = n - 1, q = 0; q < n; p = q++) {
			Vector2 pval = m_points[p];
			Vector2 qval = m_points[q];
			A += pval.x * qval.y - qval.x * pval.y;
		}
		return (A * 0.5f);
	}

	/// <summary>
	/// Rejects a corner whose cross product is at most Mathf.Epsilon, meaning reflex or degenerate.
	/// It then rejects the ear if any other remaining vertex lies inside the triangle or on its
	/// edges.
	/// </summary>
	private bool Snip(int u,int v,int w,int n,int[] V) {
		int p;
		Vector2 A = m_points[V[u]];
		Vector2 B = m_points[V[v]];
		Vector2 C = m_points[V[w]];
		
		if (Mathf.Epsilon > (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x))))
			return false;
		
		for (p = 0; p < n; p++) {
			if ((p == u) || (p == v) || (p == w))
				continue;
			Vector2 P = m_points[V[p]];
			if (InsideTriangle(A,B,C,P))
				return false;
		}
		return true;
	}

	/// <summary>
	/// True when P lies on the inner side of each edge of the counter-clockwise triangle ABC, or on
	/// an edge.
	/// </summary>
	private bool InsideTriangle(Vector2 A,Vector2 B,Vector2 C,Vector2 P) {
		float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy; float cCROSSap, bCROSScp, aCROSSbp;
		
		ax = C.x - B.x; ay = C.y - B.y;
		bx = A.x - C.x; by = A.y - C.y;
		cx = B.x - A.x; cy = B.y - A.y;
		apx = P.x - A.x; apy = P.y - A.y;
		bpx = P.x - B.x; bpy = P.y - B.y;
		cpx = P.x - C.x; cpy = P.y - C.y;
		
		aCROSSbp = ax * bpy - ay * bpx;
		cCROSSap = cx * apy - cy * apx;
		bCROSScp = bx * cpy - by * cpx;
		
		return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
	}
}

/// <summary>
/// Plain data marked Serializable so Unity can store it and show it in the inspector.
/// </summary>
[System.Serializable]
public class ShaderSwap
{
	public string	OriginalShaderName;
	public Shader	TargetShader;
	
	public string	AlphaColour;
}
