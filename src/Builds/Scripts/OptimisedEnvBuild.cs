/*
 * Turns XML asset records into components on scene objects for the environment build.
 * LoadObjectBindings reads a bindings node and resolves each identity path under an object with
 * FollowPath, which can fall back to SearchForName. It attaches an AssetBindingDetail holding
 * property bindings and appends an ObjectDetail to ObjectsPresent. LoadBoundDetails parses one
 * asset's XML for an object, sets its Identity and fills a SharedVariable per property node,
 * reusing a bound SharedProperty where a binding's id matches and handing '@'-prefixed values to
 * DynamicServerSource; each call removes the head of ObjectsPresent and sets Complete once that
 * list empties. Diagnostics logs the local position of one asset chosen by name.
 */
using UnityEngine;
using System.Xml;
using UnityEngine.SceneManagement;

public partial class OptimisedEnvBuild : MonoBehaviour 
{
	
	/// <summary>
	/// Every outcome of the parse, including a failure swallowed by the outer catch, falls through
	/// to the ObjectsPresent bookkeeping at the end, so each call removes one queued entry and
	/// clears Loading whatever S contained. Problems inside a single property node are caught per
	/// node, so one bad node does not stop the rest.
	/// </summary>
	void LoadBoundDetails(GameObject G, string S)
	{
		Debug.LogError("Loading Bound Details for "+G.name);
		
		XmlDocument Doc = new XmlDocument();
		// With no resolver, LoadXml does not fetch external DTDs or entities that S refers to.
		Doc.XmlResolver = null;
		
		try
		{
		Doc.LoadXml(S);
			
		// XmlNodeList returns null for a missing index, so a record without a name, description or
		// properties element throws here and the outer catch abandons every property.
		string name = Doc.GetElementsByTagName("name")[0].InnerText;
		string description = Doc.GetElementsByTagName("description")[0].InnerText;
			
		Identity id = G.GetComponent<Identity>();
		if (id != null)
		{
			id.Name = name;
			id.Description = description;
		}
		
		DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			
		AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();
		
		// Collected once before the loop, so SharedVariables added while reading this record are
		// not among the properties that bindings are matched against.
		SharedProperty[] ExistingProperties = G.GetComponents<SharedProperty>();
			
		XmlNodeList Nodes = Doc.GetElementsByTagName("properties")[0].ChildNodes;

		foreach (XmlNode Node in Nodes)
		{
			try
			{
				SharedVariable SV = null;

					try
					{
					// The type, id and name attributes are required: a missing one or a
					// non-integer id throws into the inner catch, which logs the message and moves
					// on to the next node.
					string type = Node.Attributes["type"].Value;
				    int id2 = int.Parse(Node.Attributes["id"].Value);
					
					string initialName = Node.Attributes["name"].Value;
					
					 bool found = false;
						
						// On a bound object, each binding whose ARDIPropID equals this node's id
						// looks for an existing property named as the binding's FromName; if
						// several share that name, the last one in component order is used.
						if (ABD != null)
							foreach (AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
						{
							//Search for the existing properties. This part is critical - You can NOT duplicate properties.
							
							if (PB.ARDIPropID == id2)
							{
								found = true;
							
							foreach (SharedProperty SP in ExistingProperties)
							{	
								if (SP.Name == PB.FromName)
								{
									Debug.Log("Reusing existing property "+PB.FromName+" as "+PB.ToName);
									SV = SP as SharedVariable;
								}
							
							}
							
							if (SV == null)
								continue;
							}
						}
						else
						{
							Debug.Log("Object Does Not Have Binding Details.");
						}
					
				
				//When in doubt, Build!
				if (ABD == null && SV == null)
				{
			    // New components are created only for objects without binding details; on a bound
			    // object, a node that matched no binding gets no component here.
			    SV = G.AddComponent<SharedVariable>();
				SV.Name = initialName;
					
					// PropertiesPresent keeps each property name once, however many assets carry
					// it.
					if (PropertiesPresent.Contains(initialName) == false)
						PropertiesPresent.Add(initialName);
				
				G.tag = "Visualisation";
				}
				
				string decimalPlaces = string.Empty;
				
				//Load Measurements
				if (type == "MEASUREMENT")
				{
					// Places is read in a separate first pass so it applies whatever the order of
					// the children. For places 1 and units "m", Format becomes "{0:f1}m", showing
					// 3.14159 as 3.1m; without a places child two decimals are used.
					int places = 2;
					
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "places")
							places = int.Parse(child.InnerText);
					}
					
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "units")
						{
							SV.Format = "{0:f"+places+"}"+child.InnerText;
						}
						if (child.Name == "measurement")
						{
							// A value starting with '@' is split on ':'; the first three fields,
							// without the '@', are rejoined as the socket key and the fourth is
							// the starting value. For "@a:b:c:7" the variable is set to 7 and
							// registered with DynamicServerSource under "a:b:c". Fewer than four
							// fields, or an empty value, throws into the inner catch.
							if (child.InnerText[0] == '@')
							{
								string[] args = child.InnerText.Split(new char[]{':'});
								
								Debug.Log("Using Old Live Data Connector");
								
								
								string socket = args[0].Substring(1)+":"+args[1]+":"+args[2];
								
								SV.Set(args[3]);
								
								DSS.AddData(SV, socket);
								
							}
							else
							{
							SV.Set(child.InnerText);	
							}
						}
						
						if (child.Name == "min"|| child.Name == "minimum")
						{
							// IncomingRange keeps, per property name, the lowest minimum (x) and
							// highest maximum (y) over all assets; a new entry holds
							// float.MinValue or float.MaxValue on the side not yet seen so the
							// first real bound replaces it. Assets with 0..100 then -5..80 give
							// (0, MinValue), (0, 100), (-5, 100), and 80 leaves y at 100.
							SV.Minimum = float.Parse(child.InnerText);
						if (IncomingRange.ContainsKey(initialName) == false)
						{
							IncomingRange.Add(initialName, new Vector2(SV.Minimum, float.MinValue));
						}
						else 
						{
							if (IncomingRange[initialName].x > SV.Minimum)
								IncomingRange[initialName] = new Vector2(SV.Minimum, IncomingRange[initialName].y);
						}
							
						}
						if (child.Name == "max" || child.Name == "maximum")
						{
							SV.Maximum = float.Parse(child.InnerText);
							
						if (IncomingRange.ContainsKey(initialName) == false)
						{
							IncomingRange.Add(initialName, new Vector2(float.MaxValue,SV.Maximum));
						}
						else 
						{
							if (IncomingRange[initialName].y < SV.Maximum)
								IncomingRange[initialName] = new Vector2(IncomingRange[initialName].x, SV.Maximum);
						}
						}
					}
				}
				
				//Load Text
				if (type == "TEXT")
				{
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "text")
						{
							
							if (child.InnerText[0] == '@')
							{
								string[] args = child.InnerText.Split(new char[]{':'});
								
								Debug.Log("Using Old Live Data Connector");
								
								string socket = args[0].Substring(1)+":"+args[1]+":"+args[2];
								
								SV.Set(args[3]);
								
								DSS.AddData(SV, socket);
							}
							else
							{
							SV.Set(child.InnerText);	
							}
							
							
						}
					}
				}
				
				//Load Lookup values
				if (type == "LOOKUP")
				{
					// LOOKUP is read the same way as TEXT: only a text child sets the value, with
					// the same '@' handling.
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "text")
						{
							if (child.InnerText[0] == '@')
							{
								string[] args = child.InnerText.Split(new char[]{':'});
								
								Debug.Log("Using Old Live Data Connector");
								
								string socket = args[0].Substring(1)+":"+args[1]+":"+args[2];
								
								SV.Set(args[3]);
								
								DSS.AddData(SV, socket);
								
							}
							else
							{
							SV.Set(child.InnerText);	
								
							}

						}
					}
				}
				
				
				//Status
				if (type == "STATUS")
				{
					// Defaults to Off/On labels; the on and off children replace them only when
					// both are present, so on "Running" and off "Stopped" give
					// "|0=Stopped|1=Running". The state child sets the value, and the range is
					// fixed at 0..0.
					string enumString = "|0=Off|1=On";
				
					string on = string.Empty;
					string off = string.Empty;
					
					SV.Animatable = false;
					
					foreach (XmlNode child in Node.ChildNodes)
					{
						if (child.Name == "on")
						{
							on = child.InnerText;
						}
						if (child.Name == "off")
						{
							off = child.InnerText;
						}
						if (child.Name == "state")
						{
							SV.Set(child.InnerText);
						}
					}
					
					if (on != string.Empty && off != string.Empty)	
						enumString = "|0="+off+"|1="+on;
					
					SV.Format = enumString;
					SV.Minimum = 0;
					SV.Maximum = 0;
				}
				
				if (type == "ENUM")
				{
					// The enum attribute holds '^'-separated "key=label" entries. A single key
					// adds one entry; a range "a-b" adds every integer from a up to b-1. For
					// "0-3=Low^5=High" the format is "|0=Low|1=Low|2=Low|5=High" and Maximum ends
					// at 5, having started from 0. Entries without '=' are skipped.
					string enumString = string.Empty;
					
					SV.Maximum = 0;
					SV.Animatable = false;
					
							string enumvalues = Node.Attributes["enum"].Value;
						
							string[] enums = enumvalues.Split(new char[]{'^'});
							
							foreach (string enum2 in enums)
							{
								
							string[] entry = enum2.Split(new char[]{'='});
							if (entry.Length > 1)
							{
							//0-1000=blah
							//32=blah
							string[] positions = entry[0].Split(new char[]{'-'});

							string val2 = entry[1];
							
							if (positions.Length == 1)
							{
							//it's just a name	
							enumString+="|"+positions[0]+"="+val2;
							
							if (SV.Maximum < int.Parse(positions[0]))
								SV.Maximum = int.Parse(positions[0]);
							}
							else
							{
							//its a range
							int min = int.Parse(positions[0]);
							int max = int.Parse(positions[1]);
							
							for (int q = min; q < max; q++)
							{
								enumString+="|"+q+"="+val2;
								if (SV.Maximum < q) SV.Maximum = q;
							}
								
							}
							}
							}
						
						SV.Format = enumString;
						
						// Value is assigned straight from the value attribute rather than through
						// Set.
						SV.Value = Node.Attributes["value"].Value;
						
					}
				
				}catch(System.Exception E)
				{
					
				Debug.Log("EXCEPTION - "+E.Message);	

				}
			

			}catch(System.Exception e)
			{
				Debug.LogError("Unable to load property from asset "+id.Name+ " due to "+e.Message);
			}
			
				
		}
	}
		catch
		{
		}


		// The head of ObjectsPresent is removed whether or not the record parsed; when the last
		// one goes, the build is marked Complete and no longer Loadable.
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0)
		{
			Complete = true;
			Loadable = false;
		}
		
	
		Loading = false;		
	}
	
	
	
	/// <summary>
	/// 0 gives the plain "{0}" format; any other n fixes n decimals, so 3 gives "{0:f3}".
	/// </summary>
	string FormatPlaces(int n = 0)
	{
		if (n == 0)
			return "{0}";
		else
		return "{0:f"+n+"}";
	}

	
	/// <summary>
	/// Route is a '/'-split path walked from Base one segment per Depth. A blank segment ends the
	/// walk at the current object and "." skips a segment without moving. Each child whose name
	/// matches is tried in turn: if the rest of the route fails beneath it, Depth is restored and
	/// the next same-named sibling is tried, so "Gauge/Needle" reaches a Needle under a second
	/// Gauge when the first has none.
	/// </summary>
	GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
	{
		
		if (Route[Depth].Trim() == string.Empty)
		{
			return Base;
		}
		
		if (Route[Depth].Trim() == ".")
		{
			return FollowPath(Base, Depth+1, ref Route);
			
		}
		
		for (int i = 0; i < Base.transform.childCount; i++)
		{
			
			if (Base.transform.GetChild(i).name == Route[Depth])
			{
				Depth++;
				if (Depth >= Route.Length)
					return Base.transform.GetChild(i).gameObject;
				
				GameObject G = FollowPath(Base.transform.GetChild(i).gameObject, Depth, ref Route);
				
				if (G!= null)
					return G;
				Depth--;
			}	
				
			
			
		}
		
		// Only the outermost call falls back: when no child path matches, the whole subtree under
		// Base is searched for the route's last segment, returning the first match in depth-first
		// child order, Base itself included.
		if (Depth == 0)
		{
			return SearchForName(Base,Route[Route.Length-1]);
		}
		
		return null;
	}
	
	/// <summary>
	/// Checks Base before its children, descending fully into each child before the next, and
	/// returns null when nothing in the subtree has that name.
	/// </summary>
	GameObject SearchForName(GameObject Base, string Name)
	{
		if (Base.name == Name)
			return Base;
		
		for (int i = 0; i < Base.transform.childCount; i++)
		{
			GameObject G = SearchForName(Base.transform.GetChild(i).gameObject, Name);
			if (G != null)
				return G;
		}	
		
		return null;
	}
	
	
	/// <summary>
	/// Each identity child names a path under G and a bound asset id; paths that resolve nowhere
	/// and ids that are 0 or not integers are skipped. The found object gets a new
	/// AssetBindingDetail whose bindings come from property children with a non-zero boundto, and
	/// an ObjectDetail for it is queued on ObjectsPresent, from which LoadBoundDetails removes
	/// entries.
	/// </summary>
	void LoadObjectBindings(GameObject G,XmlNode N)
	{
		
		Debug.Log("Loading Bindings & Connecting to ARDI");

		foreach (XmlNode n in N.ChildNodes)
		{
			if (n.Name == "identity")
			{
				string[] nodes = n.Attributes["path"].Value.Split(new char[]{'/'});
				
				GameObject found = FollowPath(G,0, ref nodes);
				
				if (found == null)
				{
				Debug.Log("Unable To Find Bound Object "+n.Attributes["path"].Value);
					
					continue;
				}
				
				Debug.Log("Found Bound Object!");
				
				string intified = n.Attributes["boundasset"].Value;
				
				int iD = 0;
				// TryParse leaves iD at 0 for text that is not an integer, so such text and an
				// explicit 0 are both skipped.
				int.TryParse(intified, out iD);
				
				if (iD == 0)
					continue;
				
				string newName = n.Attributes["fromname"].Value;
				string newIdentity = n.Attributes["toname"].Value;
				
				
				
				int id = iD;
					
				AssetBindingDetail ABD = found.AddComponent<AssetBindingDetail>();
				ABD.NewIdentity = newIdentity;
				
				SharedProperty[] props = found.GetComponents<SharedProperty>();
				
				foreach (XmlNode P in n.ChildNodes)
				{
					if (P.Name == "property")
					{
						
						intified = P.Attributes["boundto"].Value;
				
						iD = 0;
						int.TryParse(intified, out iD);
						
						if (iD == 0)
							continue;
						
						int boundID = iD;
						
						
						
					string initialName = P.Attributes["fromname"].Value;
					string newname2 = P.Attributes["toname"].Value;
						
						AssetBindingDetail.PropertyBinding PB = new AssetBindingDetail.PropertyBinding();
						
						PB.FromName = initialName;
						PB.ToName = newname2;
						// This is the id LoadBoundDetails compares with each property node's id
						// attribute to pick the existing property to reuse.
						PB.ARDIPropID = boundID;
						
						ABD.PropBindings.Add(PB);
					}
				}
				
				ObjectDetail Details = new ObjectDetail();
				
				
				Details.Style = ObjectDetail.ObjectStyle.bound;
				Details.ID = id;
				Details.Temporary = found;
				// The queued detail carries the identity's fromname; its toname went to the
				// binding detail as NewIdentity.
				Details.Name = newName;
				
				ObjectsPresent.Add(Details);
			}
		}
	}
	
	/// <summary>
	/// Does nothing while DiagnosticAssetName is empty. The asset is looked up by name on every
	/// call until found, then the cached transform is reused, and Q is logged with its local
	/// position.
	/// </summary>
	void Diagnostics (string Q)
	{
		if (DiagnosticAssetName != string.Empty)
		{
			if (DiagnosticAsset == null)
			{
				Debug.LogWarning("Searching For Asset: "+DiagnosticAssetName);
				
				GameObject G = VEAssetHierarchy.Find(DiagnosticAssetName, null);
				
				if (G != null)
				{
					DiagnosticAsset = G.transform;
					
				}
				else
				{
				Debug.LogWarning("Unable to Find Asset");	
				}

			}
			
			if (DiagnosticAsset != null)
			{
			Debug.LogWarning("Diagnostic: "+Q+" - "+DiagnosticAsset.name+" / "+DiagnosticAsset.localPosition.x+","+DiagnosticAsset.localPosition.y+","+DiagnosticAsset.localPosition.z);
			}

		}
	}
	
}
