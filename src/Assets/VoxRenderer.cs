/*
 * Builds meshes from a 3D voxel volume loaded from data/output.3dd. Generate scans every voxel in
 * the draw area and looks up its display settings by value. For each visible voxel it emits a quad
 * on every side that meets the draw-area edge or a neighbour DrawBorder accepts. Quads go into the
 * current segment's vertex, colour and per-submesh triangle lists. StartNewMesh commits a segment
 * and opens another near the vertex limit, and CommitMesh scales and uploads it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VoxRenderer : MonoBehaviour {
	public VoxData VoxelData;
	public Vector3 DrawAreaStart = new Vector3(0,0,0);
	public Vector3 DrawAreaEnd = Vector3.zero;
	public VoxelDisplay Display;
	public Material[] Mat;
	/// <summary>
	/// Settings keyed by voxel value, used for colour lookups; filled by Generate.
	/// </summary>
	Dictionary<int,VoxelDisplaySettings> VDisplay = new Dictionary<int, VoxelDisplaySettings>();
	bool Initialised = false;
	Mesh M;
	List<Vector3> Verticies;
	List<Vector2> UVs;
	List<Color32> Colours;
	/// <summary>
	/// One index list per submesh: 0 for opaque or fully transparent colours, 1 for translucent
	/// ones, matched to Mat by index.
	/// </summary>
	List<List<int>> Triangles;
	List<GameObject> OpaqueMeshes;
	List<GameObject> TransparentMeshes;
	bool Transparent = false;
	GameObject ActiveMesh;

	// Use this for initialization
	void Start () {
		Display.VR = this;
		string FN = Application.dataPath+"/data/output.3dd";
		Debug.Log("Loading "+FN);
		VoxelData.Load(FN);
		if (VoxelData.buffer!=null) {
			Debug.Log("Got Voxel Data - "+VoxelData.Width+" / "+VoxelData.Height+" / "+VoxelData.Depth);
			DrawAreaEnd = new Vector3(VoxelData.Width,VoxelData.Height,VoxelData.Depth);
			Generate();
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Builds once if Start did not; Generate sets Initialised.
		if (!Initialised) { Generate(); }	
	}

	public void Regenerate() {
		foreach (GameObject G in OpaqueMeshes) {
			Destroy(G);
		}
		OpaqueMeshes.Clear();
		Colours.Clear();
		Triangles.Clear();
		// Clearing VDisplay is required, as Generate adds each value again and Dictionary.Add
		// throws on a repeated key.
		VDisplay.Clear();
		if (UVs!=null) {
			UVs.Clear();
		}
		Debug.Log("Regenerating Data...");
		Generate();
	}

	void CommitMesh() {
		// Scales so the largest dimension spans 1 unit; e.g. a 200 x 100 x 50 volume uses 1/200,
		// moving a vertex at x = -100 to -0.5.
		float MeshScale = 1.0f / Mathf.Max(VoxelData.Width,Mathf.Max(VoxelData.Height,VoxelData.Depth));
		for (int i=0; i<Verticies.Count; i++) {
			Verticies[i] *= MeshScale;
		}
		GameObject G = OpaqueMeshes[OpaqueMeshes.Count -1];
		MeshRenderer Mr = G.GetComponent<MeshRenderer>();
		if (Mr == null) { Mr = G.AddComponent<MeshRenderer>(); }
		MeshFilter Mf = G.GetComponent<MeshFilter>();
		if (Mf == null) { Mf = G.AddComponent<MeshFilter>(); }

		Mr.materials = Mat;
		M.vertices = Verticies.ToArray();
		M.colors32 = Colours.ToArray();
		// Each triangle list becomes one submesh, so a translucent list adds a second submesh
		// drawn with the second material.
		M.subMeshCount = Triangles.Count;
		for (int i=0; i<Triangles.Count; i++) {
			M.SetTriangles(Triangles[i].ToArray(),i);
		}
		M.RecalculateNormals();
		M.RecalculateBounds();
		Mf.sharedMesh = M;
	}

	void StartNewMesh() {
		// Commits the previous segment first, since the vertex, colour and triangle lists are
		// replaced below.
		if (OpaqueMeshes.Count >0 ) {
			CommitMesh();
		}
		GameObject G = new GameObject();
		G.transform.parent = this.transform;
		G.transform.localPosition = Vector3.zero;

		OpaqueMeshes.Add(G);
		G.name = "Voxel Mesh Segment #"+OpaqueMeshes.Count;
		G.transform.localScale = new Vector3(1,1,1);
		G.transform.localRotation = Quaternion.identity;
		M = new Mesh();
		Verticies = new List<Vector3>();
		Triangles = new List<List<int>>();
		Colours = new List<Color32>();
		Triangles.Add(new List<int>());
	}

	Color32 GetColourForID(int id) {
		// Value 0 and values missing from VDisplay both give transparent black.
		if (id==0) { return new Color32(0,0,0,0); }
		try {	
			return VDisplay[id].Colour;
		} catch {
			return new Color32(0,0,0,0);
		}
	}

	bool DrawBorder(VoxelDisplaySettings Frm, int To) {
		VoxelDisplaySettings Too = null;
		foreach (VoxelDisplaySettings v in Display.Settings) {
			if (v.Value==To) { 
				Too = v;
				break;
			}
		}
		// With no settings for either value the face is not drawn; with settings for only one,
		// that one's visibility decides; visible facing hidden is drawn.
		if ((Frm==null)&&(Too==null)) { return false; }
		if (Frm==null) { return Too.Visible; }
		if (Too==null) { return Frm.Visible; }
		if ((!Frm.Visible)&&(!Too.Visible)) { return false; }
		if ((Frm.Visible)&&(!Too.Visible)) { return true; }
		if ((Too.Visible=true)&&(!Frm.Visible)) { return true; }
		// In interface-only mode the higher-valued voxel, e.g. 5 facing 3, draws the shared face;
		// other pairs fall through to the opacity test.
		if ((Display.Mode == VoxelDisplay.VoxelDisplayMode.interfaceonly)&&(Frm!=Too)&&(Frm.Value>Too.Value)) { return true; }
		// Two fully opaque voxels hide the face between them; any translucency shows it.
		if ((Frm.Colour.a==255)&&(Too.Colour.a==255)) { return false; }
		return true;
	}

	void Generate() {
		foreach (VoxelDisplaySettings vd in Display.Settings) {
			VDisplay.Add(vd.Value,vd);
		}
		Initialised = true;
		OpaqueMeshes = new List<GameObject>();
		List<int> IndexBase = new List<int> { 1 };
		StartNewMesh();
		// Order sets the side bits: -x 1, +x 2, -y 4, +y 8, -z 16, +z 32, as SideVal doubles after
		// each neighbour.
		Vector3[] Neighbours = new Vector3[] {
			new Vector3(-1,0,0),
			new Vector3(1,0,0),
			new Vector3(0,-1,0),
			new Vector3(0,1,0),
			new Vector3(0,0,-1),
			new Vector3(0,0,1),
		};
		// Subtracted from each cube so the volume is centred on the segment's origin before
		// CommitMesh scales it.
		Vector3 Offset = new Vector3(VoxelData.Width/2,VoxelData.Height/2,VoxelData.Depth/2);
		for (int y = (int)DrawAreaStart.y; y < DrawAreaEnd.y; y++) {
			for (int z = (int)DrawAreaStart.z; z < DrawAreaEnd.z; z++) {
				for (int x = (int)DrawAreaStart.x; x < DrawAreaEnd.x; x++) {
					Vector3 Cube = new Vector3(x,y,z);
					int v = VoxelData.buffer[x,y,z];
					VoxelDisplaySettings VIt = null;
					foreach (VoxelDisplaySettings vd in Display.Settings) {
						if (vd.Value==v) { 
							VIt = vd;
							break;
						}
					}
					if ((VIt==null)||(VIt.Visible==false)) { continue; }
					int Sides = 0;
					int SideVal = 1;
					bool InterfaceFace = false;
					foreach (Vector3 N in Neighbours) {
						Vector3 NCube = Cube + N;
						// Voxels of value 0 never gain sides, so they emit nothing even when their
						// settings are visible.
						if (v!=0) {
							// Sides at the draw-area limits are always drawn, closing the surface
							// where the volume is cut.
							if (NCube.x<DrawAreaStart.x) { Sides ++; SideVal <<= 1; continue; }
							else if (NCube.x>=DrawAreaEnd.x) { Sides += 2; SideVal <<= 1; continue; }
							else if (NCube.y<DrawAreaStart.y) { Sides += 4; SideVal <<= 1; continue; }
							else if (NCube.y>=DrawAreaEnd.y) { Sides += 8; SideVal <<= 1; continue; }
							else if (NCube.z<DrawAreaStart.z) { Sides += 16; SideVal <<= 1; continue; }
							else if (NCube.z>=DrawAreaEnd.z) { Sides += 32; SideVal <<= 1; continue; }
							else if (Display.Mode == VoxelDisplay.VoxelDisplayMode.interfaceonly) {
								int Neigb = VoxelData.buffer[(int)NCube.x,(int)NCube.y,(int)NCube.z];
								if (DrawBorder(VIt, Neigb)) { 
									InterfaceFace = true;
									Sides += SideVal; 
								} else {
									// A face toward an equal value is kept too, but only if the
									// voxel has at least one real interface face, checked after
									// the loop.
									if (Neigb == v) {
										Sides += SideVal; 
									}
								}
							} else {
								if (DrawBorder(VIt, VoxelData.buffer[(int)NCube.x,(int)NCube.y,(int)NCube.z])) { 
									Sides += SideVal; 
								}
							}
						}
						SideVal <<= 1;
					}
					if ((Display.Mode == VoxelDisplay.VoxelDisplayMode.interfaceonly)&&(!InterfaceFace)) { Sides = 0; }
					if (Sides == 0) { continue; }
					Color32 c = GetColourForID(v);
					int MIndex = 0;
					int n = Verticies.Count;
					// A voxel adds at most 24 vertices (6 quads of 4); starting a new segment past
					// 64000 keeps each segment under 65535 vertices.
					if (n + 24 > 64000) { 
						StartNewMesh();
						n = 0;
					}
					// Partly transparent colours, such as alpha 128, go to submesh 1, which is
					// added on first need in each segment.
					if ((c.a!=255)&&(c.a!=0)) { 
						MIndex = 1; 
						if (Triangles.Count<2) {
							Debug.Log("Bumping Number of Triangles - "+c);
							Triangles.Add(new List<int>());
						} 
					}
					Cube -= Offset;
					// Each side adds four corners and two triangles; opposite sides share a corner
					// layout but reverse the index order, so their windings differ.
					if ((Sides&1) >0) {
						Verticies.Add(Cube);
						Verticies.Add(new Vector3(Cube.x,Cube.y+1,Cube.z));
						Verticies.Add(new Vector3(Cube.x,Cube.y+1,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x,Cube.y,Cube.z+1));
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+3);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+1);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+2);
						n+=4;
					}
					if ((Sides&2) >0) {
						Verticies.Add(new Vector3(Cube.x+1,Cube.y,Cube.z));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y+1,Cube.z));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y+1,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y,Cube.z+1));
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+3);
						Triangles[MIndex].Add(n+1);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+0);
						n+=4;
					}
					if ((Sides&4) >0) {
						Verticies.Add(Cube);
						Verticies.Add(new Vector3(Cube.x+1,Cube.y,Cube.z));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x,Cube.y,Cube.z+1));
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+3);
						Triangles[MIndex].Add(n+1);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+0);
						n+=4;
					}
					if ((Sides&8) >0) {
						Verticies.Add(new Vector3(Cube.x,Cube.y+1,Cube.z));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y+1,Cube.z));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y+1,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x,Cube.y+1,Cube.z+1));
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						try {
							Triangles[MIndex].Add(n+0);
						} catch {
							Debug.Log(MIndex+" - "+Triangles.Count);
						}
						Triangles[MIndex].Add(n+3);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+1);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+2);
						n+=4;
					}
					if ((Sides&16) >0) {
						Verticies.Add(Cube);
						Verticies.Add(new Vector3(Cube.x+1,Cube.y,Cube.z));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y+1,Cube.z));
						Verticies.Add(new Vector3(Cube.x,Cube.y+1,Cube.z));
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+3);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+1);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+2);
						n+=4;
					}
					if ((Sides&32) >0) {
						Verticies.Add(new Vector3(Cube.x,Cube.y,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x+1,Cube.y+1,Cube.z+1));
						Verticies.Add(new Vector3(Cube.x,Cube.y+1,Cube.z+1));
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Colours.Add(c);
						Triangles[MIndex].Add(n+0);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+3);
						Triangles[MIndex].Add(n+1);
						Triangles[MIndex].Add(n+2);
						Triangles[MIndex].Add(n+0);
						n+=4;
					}
				}
			}
		}
		CommitMesh();
	}
}
