/*
 * Builds a list of meshes and animation clips from an FBX node tree parsed by FBXImporter.
 * CreateFromFBX walks the "Objects" node to build FBXMesh entries (vertices, faces, normals,
 * smoothing, UVs) and records model IDs and local transforms in IDMapping and MeshProperties. It
 * then walks "Connections" to join geometry to models and to set parents. Animations come from the
 * "Takes" node when the version's first character is not above '6'; otherwise ImportAnimations
 * rebuilds the stack, layer, node and curve links from the connections. Meshes must be built and
 * renamed before the connection and animation passes, because those passes match on Name and
 * ModelID. The Y and Z components are swapped throughout the import.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBXObject
{
	/// <summary>
	/// Filled in the order entries appear in Objects; the later passes look up entries by Name,
	/// GeometryID or ModelID.
	/// </summary>
	public List<FBXMesh> Meshes = new List<FBXMesh>();
	/// <summary>
	/// Maps the raw first token of a Model or Geometry entry to "name::Model" or "name::Geometry".
	/// Any entry here switches the connection pass to its ID-based branch, and Add throws on a
	/// repeated raw token.
	/// </summary>
	Dictionary<string,string> IDMapping = new Dictionary<string, string>();
	/// <summary>
	/// Local transforms read from Model entries; they are copied onto a mesh when a geometry is
	/// linked to a model of the same name.
	/// </summary>
	List<MeshTranslation> MeshProperties = new List<MeshTranslation>();
	public List<Lamination> Animations = new List<Lamination>();

	/// <summary>
	/// Holds one model's local transform; Scale starts at 1,1,1 so that a model without Lcl Scaling
	/// keeps unit scale.
	/// </summary>
	private class MeshTranslation
	{
		public FBXMesh.Vertex Position = new FBXMesh.Vertex();
		public FBXMesh.Vertex Rotation = new FBXMesh.Vertex();
		public FBXMesh.Vertex Scale = new FBXMesh.Vertex(1,1,1);
		public string ID = string.Empty;
	}

	/// <summary>
	/// Returns false only when there is no Objects node; otherwise it returns true, even when
	/// animation import throws, since that exception is caught and logged. Parse errors in mesh
	/// data are not caught.
	/// </summary>
	public bool CreateFromFBX(FBXImporter FBX)
	{
		// Begin

		bool OO = false;
		// Compares characters, not numbers: a version starting with '7' sets OO, one starting with
		// '6' does not.
		if (FBX.Version[0] > '6')
		{
			// Object Oriented FBX Document
			OO = true;
		}

		FBXImporter.Node OBJS = FBX.GetNode("Objects");
		if (OBJS == null)
		{
			return false;
		}

		foreach(FBXImporter.Node N in OBJS.Children)
		{
			// Make Mesh Objects
			if (N.Name == "Model" || N.Name == "Geometry")
			{
				// Mesh Name
				string NS = N.GetProperty(string.Empty, string.Empty);
				// The first token of the header is used as the raw ID and the second as the quoted
				// name.
				string[] PARTS = NS.Split(',');

				if (N.Name == "Model")
				{
					// A Model with more than two comma parts only records its transform and then
					// continues, so no mesh is built from it; other Model entries fall through to
					// the geometry code.
					if (PARTS.Length > 2)
					{
						PARTS[1] = PARTS[1].Trim();
						// Drops the first and last characters, then keeps the text before "::".
						// For example "Cube::Model" with its quotes becomes Cube.
						string ID = PARTS[1].Substring(1, PARTS[1].Length-2);
						string[] IDParts = ID.Split(new string[] {"::"}, System.StringSplitOptions.None);
						ID = IDParts[0];
						IDMapping.Add(PARTS[0], ID + "::Model");
						MeshTranslation MT = new MeshTranslation();
						MT.ID = ID;

						foreach(FBXImporter.Node A in N.Children)
						{
							if (A.Name == "Properties70")
							{
								if (A.Properties == null)
								{
									continue;
								}
								foreach(FBXImporter.Node.Property P in A.Properties)
								{
									// SP[0] is the quoted property name. Values are read from
									// fields 4, 6 and 5 into x, y and z, so y and z are swapped.
									string[] SP = P.Value.Split(',');
									string Name = SP[0].Substring(1, SP[0].Length-2);
									// No transform is stored until at least one mesh already
									// exists in Meshes, so the order of entries in Objects affects
									// the result.
									if (Meshes.Count == 0)
									{
										continue;
									}
									if (Name == "Lcl Translation")
									{
										FBXMesh.Vertex V = new FBXMesh.Vertex();
										V.x = float.Parse(SP[4]);
										V.y = float.Parse(SP[6]);
										V.z = float.Parse(SP[5]);
										MT.Position = V;
									}
									if (Name == "Lcl Rotation")
									{
										FBXMesh.Vertex V = new FBXMesh.Vertex();
										V.x = float.Parse(SP[4]);
										V.y = float.Parse(SP[6]);
										V.z = float.Parse(SP[5]);
										MT.Rotation = V;
									}
									if (Name == "Lcl Scaling")
									{
										FBXMesh.Vertex V = new FBXMesh.Vertex();
										V.x = float.Parse(SP[4]);
										V.y = float.Parse(SP[6]);
										V.z = float.Parse(SP[5]);
										MT.Scale = V;
									}
								}
							}
						}

						// Added even when no Properties70 was found, keeping the default
						// transform.
						MeshProperties.Add(MT);
						continue;
					}
				}

				// In OO documents the remaining Model and Geometry entries are registered as
				// geometry; this needs at least two comma parts in the header.
				if (OO)
				{
					PARTS[1] = PARTS[1].Trim();
					string ID = PARTS[1].Substring(1, PARTS[1].Length-2);
					string[] IDParts = ID.Split(new string[] {"::"}, System.StringSplitOptions.None);
					ID = IDParts[0];
					IDMapping.Add(PARTS[0], ID + "::Geometry");
				}

				// Only use Mesh Names
				int CI = NS.IndexOf(",");
				if (CI != -1)
					NS = NS.Substring(0, CI).Trim();
				if (NS[NS.Length-1] == '"')
					NS = NS.Substring(0, NS.Length-1);
				CI = NS.IndexOf("::");
				if (CI != -1)
					NS = NS.Substring(CI+2);

				// Begin Mesh

				string Data = N.GetProperty("Vertices", string.Empty);
				string Faces = N.GetProperty("PolygonVertexIndex", string.Empty);

				if (Faces == string.Empty)
					continue;
				if (Data == string.Empty)
					continue;

				FBXMesh Mesh = new FBXMesh();
				// While Name still equals GeometryID the mesh counts as not yet linked to a model;
				// the connection pass relies on this.
				Mesh.GeometryID = NS;

				string[] Parts = Data.Split(',');
				// Reads x,y,z triples with y and z swapped, and stops at the first empty element,
				// such as the one left by a trailing comma.
				for(int i=0; i<Parts.Length; i+=3)
				{
					if (Parts[i] == string.Empty)
						break;

					FBXMesh.Vertex V = new FBXMesh.Vertex();
					V.x = float.Parse(Parts[i]);
					V.y = float.Parse(Parts[i+2]);
					V.z = float.Parse(Parts[i+1]);
					Mesh.Vertices.Add(V);
				}

				List<int> FaceVerts = new List<int>();
				Parts = Faces.Split(',');
				for(int i=0; i<Parts.Length; i+=1)
				{
					if (Parts[i] == string.Empty)
						break;

					// A negative index closes a polygon, and its real index is -I-1. For example
					// 0,1,-3 gives the face {0,1,2}; indices after the last negative one never
					// form a face.
					int I = int.Parse(Parts[i]);
					if (I < 0)
					{
						FaceVerts.Add(-I - 1);
						FBXMesh.Face F = new FBXMesh.Face();
						F.Verticies = FaceVerts.ToArray();
						Mesh.Faces.Add(F);
						FaceVerts.Clear();
					}
					else 
						FaceVerts.Add(I);
				}

				foreach(FBXImporter.Node Node in N.Children)
				{
					// Properties60 values sit at fields 3, 4 and 5; translation and scaling swap y
					// and z, and rotation reads them in order.
					if (Node.Name == "Properties60")
					{
						foreach(FBXImporter.Node.Property P in Node.Properties)
						{
							string[] SP = P.Value.Split(',');
							string Name = SP[0].Substring(1, SP[0].Length-2);
							if (Mesh == null)
							{
								continue;
							}
							if (Name == "Lcl Translation")
							{
								FBXMesh.Vertex V = new FBXMesh.Vertex();
								V.x = float.Parse(SP[3]);
								V.y = float.Parse(SP[5]);
								V.z = float.Parse(SP[4]);
								Mesh.Translation = V;
							}
							if (Name == "Lcl Rotation")
							{
								FBXMesh.Vertex V = new FBXMesh.Vertex();
								V.x = float.Parse(SP[3]);
								V.y = float.Parse(SP[4]);
								V.z = float.Parse(SP[5]);
								Mesh.Rotation = V;
							}
							if (Name == "Lcl Scaling")
							{
								FBXMesh.Vertex V = new FBXMesh.Vertex();
								V.x = float.Parse(SP[3]);
								V.y = float.Parse(SP[5]);
								V.z = float.Parse(SP[4]);
								Mesh.Scale = V;
							}
						}
					}

					// Normals are taken only for ByPolygonVertex with Direct reference, giving one
					// normal per polygon-vertex with y and z swapped.
					if (Node.Name == "LayerElementNormal")
					{
						if (Node.GetProperty("MappingInformationType", string.Empty) == "ByPolygonVertex")
						{
							Mesh.NormalMapping = FBXMesh.MappingMode.ByPolygonVertex;
							if (Node.GetProperty("ReferenceInformationType", string.Empty) == "Direct")
							{
								Data = Node.GetProperty("Normals", string.Empty);
								Parts = Data.Split(',');

								for(int i=0; i<Parts.Length; i+=3)
								{
									if (Parts[i] == string.Empty)
										break;
									FBXMesh.Vertex V = new FBXMesh.Vertex();
									V.x = float.Parse(Parts[i]);
									V.y = float.Parse(Parts[i+2]);
									V.z = float.Parse(Parts[i+1]);
									Mesh.Normals.Add(V);
								}
							}
						}
					}

					if (Node.Name == "LayerElementSmoothing")
					{
						// Only faces whose smoothing value is "0" are changed; all others keep the
						// Face default. Value i applies to face i, in the order faces were built.
						if (Node.GetProperty("MappingInformationType", string.Empty) == "ByPolygon")
						{
							if (Node.GetProperty("ReferenceInformationType", string.Empty) == "Direct")
							{
								Parts = Node.GetProperty("Smoothing", string.Empty).Split(',');
								for (int i=0; i<Parts.Length; i++)
								{
									if (Parts[i] == "0")
									{
										Mesh.Faces[i].Smooth = false;
									}
								}
							}

							// With IndexToDirect, face i reads its value from Smoothing at the
							// position given by SmoothingIndex[i].
							if (Node.GetProperty("ReferenceInformationType", string.Empty) == "IndexToDirect")
							{
								Parts = Node.GetProperty("Smoothing", string.Empty).Split(',');
								string[] SMTH = Node.GetProperty("SmoothingIndex", string.Empty).Split(',');
								for (int i=0; i<SMTH.Length; i++)
								{
									if (Parts[int.Parse(SMTH[i])] == "0")
									{
										Mesh.Faces[i].Smooth = false;
									}
								}
							}
						}
					}

					if (Node.Name == "LayerElementUV")
					{
						if (Node.GetProperty("MappingInformationType", string.Empty) == "ByPolygonVertex")
						{
							// UV layers named "LevelMap" or "Level" fill SecondaryUVs instead of
							// UVs.
							bool SEC = false;
							if (Node.GetProperty("Name", string.Empty) == "LevelMap" || Node.GetProperty("Name", string.Empty) == "Level")
							{
								SEC = true;
							}
							Mesh.UVMapping = FBXMesh.MappingMode.ByPolygonVertex;
							if (Node.GetProperty("ReferenceInformationType", string.Empty) == "Direct")
							{
								Data = Node.GetProperty("UV", string.Empty);
								Parts = Data.Split(',');
								// Direct UVs are read as u,v pairs in order.
								for(int i=0; i<Parts.Length; i+=2)
								{
									FBXMesh.UV UV = new FBXMesh.UV();
									UV.u = float.Parse(Parts[i]);
									UV.v = float.Parse(Parts[i+1]);
									if (!SEC)
										Mesh.UVs.Add(UV);
									else
										Mesh.SecondaryUVs.Add(UV);
								}

							}

							if (Node.GetProperty("ReferenceInformationType", string.Empty) == "IndexToDirect")
							{
								Data = Node.GetProperty("UV", string.Empty);
								Parts = Data.Split(',');
								string[] FC = Node.GetProperty("UVIndex", string.Empty).Split(',');
								// Each UVIndex entry is doubled to reach its u,v pair; index 3
								// reads Parts[6] and Parts[7]. This yields one UV per
								// polygon-vertex.
								foreach (string I in FC)
								{
									int IX = int.Parse(I);
									IX *= 2;
									FBXMesh.UV UV = new FBXMesh.UV();
									UV.u = float.Parse(Parts[IX]);
									UV.v = float.Parse(Parts[IX+1]);
									if (!SEC)
										Mesh.UVs.Add(UV);
									else
										Mesh.SecondaryUVs.Add(UV);
								}

							}
						}
					}

					if (Node.Name == "LayerElementTexture")
					{
					}

					if (Node.Name == "LayerElementMaterial")
					{
					}

				}

				Mesh.Name = NS;

				Meshes.Add(Mesh);
			}
		}

		// Child name to parent name, collected from connections that are not geometry-to-model and
		// resolved only after all connections are read; Add throws on a repeated child name.
		Dictionary<string, string> ParentMapping = new Dictionary<string, string>();

		// Link Meshes
		OBJS = FBX.GetNode("Connections");

		// Each value has the form type, from, to, with an optional property name after them.
		foreach(FBXImporter.Node.Property P in OBJS.Properties)
		{
			if (P.Name == "Connect" || P.Name == "C")
			{
				string[] Args = P.Value.Split(',');
				// Cleaned names are used only for the old-style name matching below.
				string From = Cleanup(Args[1]);
				string To = Cleanup(Args[2]);

				if (To == "Scene")
					continue;

				int FromIndex = -1;
				int ToIndex = -1;
				// When several meshes share a name, the last match wins.
				for (int i=0; i<Meshes.Count; i++)
				{
					if (Meshes[i].Name == From)
						FromIndex = i;
					if (Meshes[i].Name == To)
						ToIndex = i;
				}

				// The ID-based branch runs whenever any Model or Geometry ID was registered;
				// otherwise links are made by mesh name alone.
				if (IDMapping.Count > 0)
				{
					// New Style Names
					Args[1] = Args[1].Trim();
					Args[2] = Args[2].Trim();
					// Connections whose ends were not registered, such as materials or animation
					// objects, are skipped.
					if (!IDMapping.ContainsKey(Args[1]))
						continue;
					if (!IDMapping.ContainsKey(Args[2]))
						continue;
					string FromLO = IDMapping[Args[1]];
					string ToLO = IDMapping[Args[2]];

					string[] PAT = FromLO.Split(new string[] {"::"}, System.StringSplitOptions.None);
					string[] PET = ToLO.Split(new string[] {"::"}, System.StringSplitOptions.None);

					// A geometry-to-model link finds the mesh whose GeometryID equals the raw
					// source ID, renames it to the model name and stores ModelID for
					// ImportAnimations. Every other registered pair goes into ParentMapping.
					if (PAT[1] == "Geometry" && PET[1] == "Model")
					{
						ToIndex = -1;
						for (int i=0; i<Meshes.Count; i++)
						{
							if (Meshes[i].GeometryID == Args[1])
							{
								ToIndex = i;
								break;
							}
						}

						if (ToIndex == -1)
						{
							continue;
						}

						// Only the first model linked to a geometry renames it; any later link is
						// just logged.
						if (Meshes[ToIndex].Name == Meshes[ToIndex].GeometryID)
						{
							Meshes[ToIndex].Name = PET[0];
							Meshes[ToIndex].ModelID = Args[2];
						}
						else 
						{
							System.Console.WriteLine("ERROR: A link from one geometry to multiple meshes are not current supported.");
						}

						// Copies the first stored transform whose ID equals the mesh's new name.
						foreach(MeshTranslation MT in MeshProperties)
						{
							if (Meshes[ToIndex].Name == MT.ID)
							{
								Meshes[ToIndex].Translation = MT.Position;
								Meshes[ToIndex].Rotation = MT.Rotation;
								Meshes[ToIndex].Scale = MT.Scale;
								break;
							}
						}
					}
					else ParentMapping.Add(PAT[0], PET[0]);
				
				} 
				else if (ToIndex >= 0 && FromIndex >= 0)
				{
					// Old Style Names
					Meshes[FromIndex].Parent = Meshes[ToIndex];
				}
			}
		}

		// Parents are matched by mesh Name after renaming, so only names produced by the pass
		// above can match.
		foreach (KeyValuePair<string, string> Pair in ParentMapping)
		{
			int FromIndex = -1;
			int ToIndex = -1;
			for (int i=0; i<Meshes.Count; i++)
			{
				if (Meshes[i].Name == Pair.Key)
					FromIndex = i;
				if (Meshes[i].Name == Pair.Value)
					ToIndex = i;
			}
			if (ToIndex >= 0 && FromIndex >= 0)
			{
				Meshes[FromIndex].Parent = Meshes[ToIndex];
			}
		}

		if (!OO)
		{
			OBJS = FBX.GetNode("Takes");
			if (OBJS != null)
			{
				if (OBJS.Children != null)
				{
					if (OBJS.Children.Count > 0)
					{
						foreach(FBXImporter.Node N in OBJS.Children)
						{
							System.Console.WriteLine("Asset Has Animations!");
							if (N.Name == "Take")
							{
								Lamination.LanimBuilder Anim = new Lamination.LanimBuilder();
								string TO = N.GetProperty("ReferenceTime", string.Empty);
								// The second comma field of ReferenceTime divides every key time
								// in this take.
								long TM = long.Parse(TO.Split(',')[1]);


								foreach(FBXImporter.Node NT in N.Children)
								{
									if (NT.Name == "Model")
									{
										string Path = string.Empty;
										// Generate Path
										string PC = NT.GetProperty(string.Empty, string.Empty);
										int R = PC.IndexOf("::");
										PC = PC.Substring(R+2);

										Path = string.Empty;

										FBXMesh MS = null;
										foreach(FBXMesh M in Meshes)
										{
											if (M.Name == PC)
											{
												MS = M;
												break;
											}
										}

										// Builds a path from the mesh up to, but not including,
										// its root. Hand→Arm→Root gives "Arm/Hand/", and a mesh
										// with no parent gives an empty path.
										while(MS != null)
										{
											if (MS.Parent == null)
												break;
											if (Path != string.Empty)
												Path = MS.Name + "/" + Path;
											else Path = MS.Name;
											MS = MS.Parent;
										}

										if (Path != string.Empty)
											Path += "/";

										string MN = NT.GetProperty(string.Empty, string.Empty);

										UnityEngine.Debug.Log("Component '" + MN + " is animated.");

										foreach(FBXImporter.Node NC in NT.Children)
										{
											if (NC.Name == "Channel")
											{
												foreach(FBXImporter.Node NET in NC.Children)
												{
													if (NET.Name == "Channel")
													{
														// Three nested Channel levels: the group (only
														// "Transform" is used), the component T, R or S, and
														// the axis.
														foreach(FBXImporter.Node State in NET.Children)
														{
															if (State.Name == "Channel")
															{

																string ChannelPath = Path;
																if (NC.GetProperty(string.Empty, string.Empty) == "Transform")
																{
																	string SCMP = string.Empty;
																	if (NET.GetProperty(string.Empty, string.Empty) == "T")
																	{
																		ChannelPath += "Translate:";
																		SCMP = "Translate:";
																	}

																	if (NET.GetProperty(string.Empty, string.Empty) == "R")
																	{
																		ChannelPath += "Rotate:";
																		SCMP = "Rotate:";
																	}

																	if (NET.GetProperty(string.Empty, string.Empty) == "S")
																	{
																		ChannelPath += "Scale:";
																		SCMP = "Scale:";
																	}

																	string CD = State.GetProperty(string.Empty, string.Empty);
																	// Axis letters Y and Z are swapped to match the
																	// swapped vertex data.
																	if (CD == "Z") CD = "Y";
																	else if (CD == "Y") CD = "Z";

																	ChannelPath += CD;
																	SCMP += CD;
																	// Channels with zero or one key are skipped.
																	if (State.GetProperty("KeyCount", string.Empty) == "1")
																	{
																		continue;
																	}

																	if (State.GetProperty("KeyCount", string.Empty) == "0")
																	{
																		continue;
																	}

																	Lamination.ChannelBuilder CH = Anim.AddChannel(ChannelPath);
																	CH.Default = float.Parse(State.GetProperty("Default", string.Empty));

																	string[] KF = State.GetProperty("Key", string.Empty).Split(',');
																	// Keys come in strides of three (time, value,
																	// flags), and each time is divided by TM.
																	for (int i=0; i<KF.Length; i+=3)
																	{
																		long XX = long.Parse(KF[i]);
																		float V = float.Parse(KF[i+1]);
																		// Values on all three rotation axes are negated.
																		if (SCMP == "Rotate:Y")
																		{
																			V = -V;
																		}
																		if (SCMP == "Rotate:X")
																		{
																			V = -V;
																		}
																		if (SCMP == "Rotate:Z")
																		{
																			V = -V;
																		}
																		float Time = (float)((double)XX / TM);
																		CH.Keyframes.Add(Time, V);
																	}
																}
															}
														}

													}
												}
											}



										}
									}
								}

								// Key = s64(time),f32(val),s32(flags),s64(time), ...
								Animations.Add(Anim.Create());
							}
						}
					}
				}
			}
		}
		else try
		{
			// Any exception here is logged, and CreateFromFBX still returns true.
			ImportAnimations(ref FBX);
		}
		catch(System.Exception X)
		{
			UnityEngine.Debug.LogError("Animation Import Failed @ " + X.Message + " / " + X.StackTrace);
		}

		return true;
	}

	/// <summary>
	/// One connection whose source is an animation object; its ToStyle is model when the target is
	/// a mesh's ModelID.
	/// </summary>
	private class AnimLinkage
	{
		public enum AnimLinkageStyle
		{
			// FromStyle
			curve,
			node,
			// AND
			// ToStyle
			layer,
			stack,
			model,
		}

		public string FromID;
		public string ToID;
		public string ToProperty;
		public AnimLinkageStyle FromStyle;
		public AnimLinkageStyle ToStyle;
	}

	/// <summary>
	/// Static lookup built on first use and shared by all instances; it maps transform property
	/// aliases to 0 (rotate), 1 (translate) or 2 (scale).
	/// </summary>
	static Dictionary<string, int> lu;

	/// <summary>
	/// Indexes animation objects by the trimmed first header token and turns the connections that
	/// start at one into linkages. For each stack it follows layer, node, model and curve links,
	/// writing one channel per curve into a single builder, so all stacks end up merged into one
	/// normalised clip.
	/// </summary>
	private void ImportAnimations(ref FBXImporter FBX)
	{
		List<AnimLinkage> Linkages = new List<AnimLinkage>();
		Dictionary<string, FBXImporter.Node> AnimationStack = new Dictionary<string, FBXImporter.Node>();
		Dictionary<string, FBXImporter.Node> AnimationLayer = new Dictionary<string, FBXImporter.Node>();
		Dictionary<string, FBXImporter.Node> AnimationNode = new Dictionary<string, FBXImporter.Node>();
		Dictionary<string, FBXImporter.Node> AnimationCurve = new Dictionary<string, FBXImporter.Node>();
		List<string> KeyFrames = new List<string>();

		FBXImporter.Node OBJS = FBX.GetNode("Objects");
		foreach(FBXImporter.Node ObjectNode in OBJS.Children)
		{
			string S;

			if (ObjectNode.Name == "AnimationCurve")
			{
				S = ObjectNode.GetProperty(string.Empty, string.Empty);
				string[] SPLIT = S.Split(',');
				SPLIT[0] = S = SPLIT[0].Trim();
				AnimationCurve.Add(S, ObjectNode);
				KeyFrames.Add(S);
			}

			if (ObjectNode.Name == "AnimationCurveNode")
			{
				S = ObjectNode.GetProperty(string.Empty, string.Empty);
				string[] SPLIT = S.Split(',');
				SPLIT[0] = S = SPLIT[0].Trim();
				AnimationNode.Add(S, ObjectNode);
				KeyFrames.Add(S);
			}

			if (ObjectNode.Name == "AnimationLayer")
			{
				S = ObjectNode.GetProperty(string.Empty, string.Empty);
				string[] SPLIT = S.Split(',');
				SPLIT[0] = S = SPLIT[0].Trim();
				AnimationLayer.Add(S, ObjectNode);
				KeyFrames.Add(S);
			}

			if (ObjectNode.Name == "AnimationStack")
			{
				S = ObjectNode.GetProperty(string.Empty, string.Empty);
				string[] SPLIT = S.Split(',');
				SPLIT[0] = S = SPLIT[0].Trim();
				AnimationStack.Add(S, ObjectNode);
				KeyFrames.Add(S);
			}
		}

		OBJS = FBX.GetNode("Connections");
		AnimLinkage AL;
		foreach(FBXImporter.Node.Property P in OBJS.Properties)
		{
			string LX = string.Empty;
			string S = P.Value;
			string[] SPLIT = S.Split(',');
			string S2 = SPLIT[1].Trim();
			string S3 = SPLIT[2].Trim();

			// Only connections whose source is an animation object are kept.
			if (!KeyFrames.Contains(S2))
				continue;

			AL = new AnimLinkage();

			if (AnimationStack.ContainsKey(S2))
			{
				// This key frame is an animation stack.
				AL.FromStyle = AnimLinkage.AnimLinkageStyle.stack;
			}
			else if (AnimationLayer.ContainsKey(S2))
			{
				// This key frame is an animation layer.
				AL.FromStyle = AnimLinkage.AnimLinkageStyle.layer;
			}
			else if (AnimationNode.ContainsKey(S2))
			{
				// This key frame is an animation node.
				AL.FromStyle = AnimLinkage.AnimLinkageStyle.node;
			}
			else
			{
				// This key frame is an animation curve.
				AL.FromStyle = AnimLinkage.AnimLinkageStyle.curve;
			}

			FBXMesh Mesh = null;

			// A target that is not an animation object must match some mesh's ModelID; otherwise
			// the connection is dropped.
			if (!KeyFrames.Contains(S3))
			{
				// this isn't a key frame, is there a mesh with this ID?
				foreach (FBXMesh M in Meshes)
				{
					if (M.ModelID == S3)
					{
						Mesh = M;
						break;
					}
				}
				if (Mesh == null)
					continue;

				AL.ToStyle = AnimLinkage.AnimLinkageStyle.model;
			}
			else
			{
				if (AnimationStack.ContainsKey(S3))
				{
					// This key frame is an animation stack.
					AL.ToStyle = AnimLinkage.AnimLinkageStyle.stack;
				}
				else if (AnimationLayer.ContainsKey(S3))
				{
					// This key frame is an animation layer.
					AL.ToStyle = AnimLinkage.AnimLinkageStyle.layer;
				}
				else if (AnimationNode.ContainsKey(S3))
				{
					// This key frame is an animation node.
					AL.ToStyle = AnimLinkage.AnimLinkageStyle.node;
				}
				else
				{
					// This key frame is an animation curve.
					AL.ToStyle = AnimLinkage.AnimLinkageStyle.curve;
				}
			}

			// "OP" connections carry a quoted property name as a fourth field, which is stripped
			// of its quotes; "d|X" in quotes becomes d|X.
			if (SPLIT[0] == "\"OP\"")
			{
				LX = SPLIT[3].Trim();
				LX = LX.Substring(1, LX.Length-2);
			}

			AL.FromID = S2;
			AL.ToID = S3;
			AL.ToProperty = LX;

			Linkages.Add(AL);
		}
			

		Lamination.LanimBuilder Anim = new Lamination.LanimBuilder();
		foreach(KeyValuePair<string, FBXImporter.Node> StackP in AnimationStack)
		{
			long LocalStart = 0;
			long LocalStop = 0;

			// Timing values are read from field 4 of the properties of the stack's first child.
			foreach(FBXImporter.Node.Property P in StackP.Value.Children[0].Properties)
			{
				string[] XP = P.Value.Split(',');
				if (XP[0] == "\"ReferenceStart\"")
				{
					LocalStart = long.Parse(XP[4].Trim());
				}
				if (XP[0] == "\"ReferenceEnd\"")
				{
					LocalStart = long.Parse(XP[4].Trim());
				}
				if (XP[0] == "\"ReferenceStop\"")
				{
					LocalStart = long.Parse(XP[4].Trim());
				}
				if (XP[0] == "\"LocalStop\"")
				{
					LocalStart = long.Parse(XP[4].Trim());
				}
			}
			double TOTAL = LocalStop - LocalStart;
			if (TOTAL == 0.0f) continue;
			foreach(AnimLinkage A in Linkages)
			{
				// Walks links backwards: A joins a layer to this stack, L joins a node to that
				// layer, LL joins the node to a model, and LLL joins curves to the node.
				if (A.ToStyle == AnimLinkage.AnimLinkageStyle.stack && A.ToID == StackP.Key)
				{
					string LFromID = A.FromID;

					// This links to this specific animation stack node. Apply the animations!
					foreach(AnimLinkage L in Linkages)
					{
						if (L.ToID == LFromID)
						{
							// Which object needs to be animated in this specified layer badly out of the animation stack...
							string ModelIDS = string.Empty;

							// Yes, the animation stack is very confusing to men.
							string XID = L.FromID;
							string ModelProperty = string.Empty;

							foreach(AnimLinkage LL in Linkages)
							{
								// The first model link of the node gives both the target mesh's
								// ModelID and the transform property being animated.
								if (LL.ToStyle == AnimLinkage.AnimLinkageStyle.model && LL.FromID == XID)
								{
									ModelIDS = LL.ToID;
									ModelProperty = LL.ToProperty;
									break;
								}
							}

							// Which mesh, out of all of these... this is really hard to understand...
							FBXMesh Mesh = null;
							foreach (FBXMesh M in Meshes)
							{
								if (M.ModelID == ModelIDS)
								{
									Mesh = M;
									break;
								}
							}

							if (Mesh == null)
							{
								UnityEngine.Debug.Log("Can't find mesh for keyframe...");
								continue;
							}

							string Path = string.Empty;

							// Builds the same path as in the Takes branch, except that a mesh with
							// no parent uses its own name, such as "Root/".
							while(Mesh != null)
							{
								if (Mesh.Parent == null)
									break;
								if (Path != string.Empty)
									Path = Mesh.Name + "/" + Path;
								else Path = Mesh.Name;
								Mesh = Mesh.Parent;
							}

							if (Path != string.Empty)
								Path += "/";
							else
								Path = Mesh.Name + "/";

							// Find out what animation curves are linked to this node...
							string Add = string.Empty;
							string Channel = string.Empty;

							if (ModelProperty != null)
							{
								// An unknown property leaves Add empty, so the channel name
								// becomes just ":X" and so on.
								if (lu == null)
								{
									lu = new Dictionary<string, int>(7);
									lu.Add("Lcl Rotation", 0);
									lu.Add("Lcl Rotate", 0);
									lu.Add("Lcl Translation", 1);
									lu.Add("Lcl Translate", 1);
									lu.Add("Lcl Position", 1);
									lu.Add("Lcl Scaling", 2);
									lu.Add("Lcl Scale", 2);
								}
								int ia;
								if (lu.TryGetValue(ModelProperty, out ia))
								{
									switch (ia)
									{
									case 0:
										Add = "Rotate";
										break;
									case 1:
										Add = "Translate";
										break;
									case 2:
										Add = "Scale";
										break;
									}
								}
							}

							foreach(AnimLinkage LLL in Linkages)
							{
								if (LLL.ToID == XID && LLL.FromStyle == AnimLinkage.AnimLinkageStyle.curve)
								{
									// Animation curve...
									string Property = LLL.ToProperty;
									string ShortID = LLL.FromID;

									// d|Y maps to Z and d|Z maps to Y. Any other property keeps
									// Channel from the previous curve of this node, or empty for
									// the first.
									if (Property == "d|X")
									{
										Channel = Add + ":X";
									}
									if (Property == "d|Y")
									{
										Channel = Add + ":Z";
									}
									if (Property == "d|Z")
									{
										Channel = Add + ":Y";
									}
									// Curve properties: KeyCount, Default
									FBXImporter.Node CurvesNode = AnimationCurve[ShortID];
									string FreqData = CurvesNode.GetProperty("KeyTime", string.Empty);
									string ValueData = CurvesNode.GetProperty("KeyValueFloat", string.Empty);
									Lamination.ChannelBuilder CH = Anim.AddChannel(Path + Channel);
									CH.Default = float.Parse(CurvesNode.GetProperty("Default", string.Empty));

									string[] Freq = FreqData.Split(',');
									string[] Value = ValueData.Split(',');
									// KeyTime and KeyValueFloat are paired by index, and each time
									// is divided by the fixed constant below.
									for(int i=0; i<Freq.Length; i++)
									{
										long XX = long.Parse(Freq[i]);
										float V = float.Parse(Value[i]);
										float Time = (float)((double)XX / 100000000L);
										// Only Rotate:Y is negated here. Any exception from adding
										// a key is swallowed, so that key is simply dropped.
										try
										{
											if (Channel == "Rotate:Y")
											{
												V = -V;
											}
											CH.Keyframes.Add(Time, V);
										}catch(System.Exception)
										{
										}
									}
								}
							}
						}
							
					}
				}
			}
		}
		// Normalises the merged channels of all stacks before building the single clip.
		Anim.Normalise(1f);
		Animations.Add(Anim.Create());
	}

	/// <summary>
	/// Trims the string, strips the surrounding quotes when it starts with one, and keeps the text
	/// after "::". For example, "Model::Arm" in quotes gives Arm.
	/// </summary>
	private string Cleanup(string S)
	{
		string SX = S.Trim();
		if (SX[0] == '"')
			SX = SX.Substring(1, SX.Length-2);
		int CI = SX.IndexOf("::");
		if (CI != -1)
			SX = SX.Substring(CI+2);
		return SX;
	}
}
