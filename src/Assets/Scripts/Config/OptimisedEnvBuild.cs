/*
 * Downloads an environment's description from the server and builds its scene layers from it.
 * RequestEnvironmentModels parses the detail XML into bounds, axis direction and a VR height,
 * writes the bounds into EnvironmentConstraints' static fields and sets navigation speeds from
 * them. It then walks each level node and either builds an image plane at once (photomap, photo)
 * or starts a per-format download coroutine. Each plane built here is added to EnvironmentObjects
 * and grouped in PhotoMapTextures by its image URL. When EnvironmentObjects reaches
 * EnvironmentsToLoad, FinishedLoadingEnvironmentPart starts LoadMapTexture, which downloads each
 * URL once and applies the image to every plane in its group.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

public partial class OptimisedEnvBuild : MonoBehaviour 
{
	/// <summary>
	/// para[0] is the display mode name and para[1] the gradient name sent to the server. The
	/// downloaded image goes to every DisplayModeInfo whose Name matches, and clamping keeps the
	/// gradient's end colours from wrapping. If no mode matches, the texture is simply dropped.
	/// </summary>
	private IEnumerator RequestScaleTexture(object[] para)
	{
		string ModeName = (string)para[0];
		string TextureName = (string)para[1];
		
		
		string URL = "http://" + ServerName + "/tools/gradient/getgradient?sp=" + TextureName;
		WWW www = new WWW(URL);
		yield return www;
		
		
		
		Texture2D tx = www.texture;
		www.texture.wrapMode = TextureWrapMode.Clamp;
		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
		foreach(DisplayModeInfo DMI in DMB.DisplayModes)
		{
			if(DMI.Name == ModeName)
			{
				DMI.ScaleImage = tx;
				DMI.ScaleImage.wrapMode = TextureWrapMode.Clamp;
				DMI.VariableMaterial.mainTexture = DMI.ScaleImage;
				DMI.ScaleImage.name = ModeName + " Scale";
				}
		}
	}

	/// <summary>
	/// para[0] is the environment id put into the detail URL, while EnvironmentAsset is the id
	/// stored in sparams[0] for every level download below.
	/// </summary>
	private IEnumerator RequestEnvironmentModels(object[] para)
	{
		int ID = (int)para[0];

		// Polls every 0.1 seconds and only goes on once EnvironmentAsset holds something other
		// than -1.
		while(EnvironmentAsset == -1)
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		Debug.Log ("Requesting Environment - " + "http://" + ServerName + "/api/getenvdetail?id=" + ID);
		WWW www = new WWW("http://" + ServerName + "/api/getenvdetail?id=" + ID);
		yield return www;
		
		Debug.LogWarning("Loaded Environment Detail: " + www.text);
		XmlDocument Doc = new XmlDocument();
		// LoadXml throws on text that is not XML, and nothing here catches it, so the coroutine
		// would stop at this point.
		Doc.LoadXml(www.text);
		
		XmlNodeList L = Doc.GetElementsByTagName("physicalextents");
		
		// physicalextents is read as "x,y,z", so "120.5,3,80" gives (120.5, 3, 80). If any part
		// fails to parse or fewer than three parts exist, scaling falls back to (1,1,1) and
		// NativeScaling is set.
		string[] bits = L[0].InnerText.Split(',');
		try {
		EnvironmentScaling = new Vector3(float.Parse(bits[0], CultureInfo.InvariantCulture), float.Parse(bits[1], CultureInfo.InvariantCulture), float.Parse(bits[2], CultureInfo.InvariantCulture));
		}
		catch
		{
		EnvironmentScaling = new Vector3(1, 1, 1);
			NativeScaling = true;
		}

		// Both vectors start at zero, so missing bound tags leave zeros. The XML's 2D miny and
		// height map onto Unity's z axis, y stays zero, and a bad value ends the loop but keeps
		// the values already read.
		EnvBoundMin = new Vector3(0.0f, 0.0f, 0.0f);
		EnvBoundSize = new Vector3(0.0f, 0.0f, 0.0f);
		L = Doc.GetElementsByTagName("bounds");
		try
		{
		foreach(XmlNode k in (L[0].ChildNodes))
		{
			if(k.Name == "minx")
			{
				EnvBoundMin.x = float.Parse(k.InnerText, CultureInfo.InvariantCulture);
			}
			if(k.Name == "miny")
			{
				EnvBoundMin.z= float.Parse(k.InnerText, CultureInfo.InvariantCulture);
			}
			if(k.Name == "width")
			{
				EnvBoundSize.x = float.Parse(k.InnerText, CultureInfo.InvariantCulture);
			}
			if(k.Name == "height")
			{
				EnvBoundSize.z = float.Parse(k.InnerText, CultureInfo.InvariantCulture);
			}
		}
		}
		catch
		{
		}
		
		// A missing yaxis tag makes L[0] null, and the exception is swallowed, so YAxis keeps its
		// earlier value.
		L = Doc.GetElementsByTagName("yaxis");
		try
		{
			YAxis = L[0].InnerText;
		}
		catch
		{
		
		}
		// 1.8 is used both when vrheight is absent and when its text is not a number.
		string VRHeight = "1.8";
		L = Doc.GetElementsByTagName("vrheight");
		try
		{
			VRHeight = L[0].InnerText;
		}
		catch
		{
		
		}
		try
		{
			HumanScaling = float.Parse(VRHeight, CultureInfo.InvariantCulture);
		}
		catch
		{
			HumanScaling = 1.8f;
		}	

		EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
		// These statics are read later by the photo branch, by the speed settings below and by
		// ARDIToUnity in PreparePhoto, so they must be set before the level loop.
		EnvironmentConstraints.OffsetX = EnvBoundMin.x;
		EnvironmentConstraints.OffsetY = EnvBoundMin.z;
		EnvironmentConstraints.Width = EnvBoundSize.x;
		EnvironmentConstraints.Height = EnvBoundSize.z;
		
		// Only the exact text "down" flips the axis. InvertY then negates EnvBoundMin.z, so the
		// bound origin lies on the opposite side of the map.
		EnvironmentConstraints.YUp = true;
		InvertY = false;
		if(YAxis == "down")
		{
			EnvironmentConstraints.YUp = false;
			InvertY = true;
		}

if(InvertY)
{
EnvBoundMin.z = -EnvBoundMin.z;
}

		// Speeds scale with the smaller extent: Width 500 and Height 200 give min 200, so
		// FlightSpeed and WalkSpeed are 4 and RunSpeed is 10.
		OrbitalCamera OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		if(OC != null)
		{
		OC.FlightSpeed = Mathf.Min (EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 50.0f;
		}
		
		if(IglooController != null)
		{
		IglooController.WalkSpeed = Mathf.Min (EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 50.0f;
		IglooController.RunSpeed = Mathf.Min (EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 20.0f;
		}
		
		// With HumanScaling 1.8 and the same 200, MaxSpeed is 200 / 45 ≈ 4.44 and MaxAcc is ≈
		// 6.67. A taller VR height gives slower movement.
		if( VR.Mode ==  VR.VRMode.steamvr)
		{
			VRNavigation VRN = VR.Cam.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();
			VRN.MaxSpeed = Mathf.Min (EnvironmentConstraints.Height, EnvironmentConstraints.Width) / (25.0f * HumanScaling);
			VRN.MaxAcc = VRN.MaxSpeed * 1.5f;
		}
	
		L = Doc.GetElementsByTagName("levels");

		int j = -1;
		bool AnyEnvironments = false;

		// Each level child counts once here, and FinishedLoadingEnvironmentPart compares this
		// total with EnvironmentObjects.Count.
		EnvironmentsToLoad = L[0].ChildNodes.Count;
		foreach(XmlNode i in L[0].ChildNodes)
		{
			j++;

			Vector3 AssetOffset = new Vector3(0, 0, 0);
			
			// Layout read by the Request*Model coroutines: [0] asset id, [1] level number or null,
			// [2] options string, [3] level text, [4] offset, [5] the XML node. The array is
			// shared by all coroutines started for this node, and they read it after their
			// download, so they see any later writes to it.
			object[] sparams = new object[6];
			sparams[0] = EnvironmentAsset;
			// "*" sends a request with no level parameter. Otherwise the position j+1 is used (the
			// third child gives 3) unless an integer id attribute replaces it.
			if(i.InnerText == "*") {
				sparams[1] = null;
			}
			else {
				sparams[1] = j+1;
				try
				{
				sparams[1] = int.Parse(i.Attributes["id"].Value);
				}
				catch
				{
				}
			}
			
			// The level text is joined with the options attribute, so text "ground" with options
			// "photomap" becomes "ground|photomap". Either part can then supply the format token.
			string opts = i.InnerText;
			try
			{
				XmlNode node = i.Attributes.GetNamedItem("options");
				if (node != null)
				{
					opts = opts + "|" + node.Value;
				}
			}
			catch
			{
			}
			
			// Each offset attribute is optional, and a missing or bad one leaves that component at
			// 0.
			try
			{
				AssetOffset.z = float.Parse(i.Attributes["z"].Value);
			}
			catch
			{
			}
			
			try
			{
				AssetOffset.x = float.Parse(i.Attributes["offsetx"].Value);
			}
			catch
			{
			}
			
			try
			{
				AssetOffset.y = float.Parse(i.Attributes["offsety"].Value);
			}
			catch
			{
			}
			
			sparams[2] = opts; 
			sparams[3] = i.InnerText;
			// Assigning the Vector3 into the object array boxes a copy, so later changes to
			// AssetOffset do not reach sparams[4] unless it is assigned again, as the svgmap
			// branch does.
			sparams[4] = AssetOffset;
			sparams[5] = i;
			
			XmlNode xn = i.Attributes.GetNamedItem("hidden");
			
			if(xn != null)
			{
			if(xn.Value	== "true")
			{
			HiddenLevels.Add(i.InnerText);
			}
			}
			
			// Every recognised token starts its own load. The generic RequestEnvironmentModel runs
			// only when no token matched.
			bool LoadDone = false;
			string[] ob = opts.Split('|');
			foreach(string o in ob)
			{
				if(o == "photomap") 
				{
					// The level number comes from the id attribute or the position j+1.
					// duplicateof replaces it so this plane shares another level's image URL, and
					// scale enlarges the plane.
					int Target = i.Attributes["id"] != null ? int.Parse(i.Attributes["id"].Value) : j + 1;
					XmlNode xnn = i.Attributes.GetNamedItem("duplicateof");
					if(xnn != null)
					{
						Target = int.Parse(xnn.Value);
					}
					float scale = 1.0f;
					xnn = i.Attributes.GetNamedItem("scale");
					if(xnn != null)
					{
						scale = float.Parse (xnn.Value);
					}
					
					Vector3 TL = new Vector3(EnvBoundMin.x, EnvBoundMin.y);;
					Vector3 BR = TL + new Vector3(EnvBoundSize.x, EnvBoundSize.z);
					
					xnn = i.Attributes.GetNamedItem("tlx");
					if(xnn != null)
					{
						TL = new Vector3(float.Parse(i.Attributes["tlx"].Value), float.Parse(i.Attributes["tly"].Value), AssetOffset.z);
						BR = new Vector3(float.Parse(i.Attributes["brx"].Value), float.Parse(i.Attributes["bry"].Value), AssetOffset.z);
					}
					
					GameObject go = PrepareMap(ID, Target, AssetOffset.z, i.InnerText, scale);
					LoadDone = true;
				}
				else if(o == "photo") 
				{
					// This branch needs id and z attributes, because their parses are not guarded.
					// With OffsetX 10, OffsetY 20, OffsetZ 0, z 5, Width 100 and Height 50, TL is
					// (10,5,20) and BR is (110,5,70). tlx/tly/brx/bry, when given, replace both
					// corners, with z as the height.
					int Target = int.Parse(i.Attributes["id"].Value);
					XmlNode xnn = i.Attributes.GetNamedItem("duplicateof");
					if(xnn != null)
					{
						Target = int.Parse(xnn.Value);
					}
					float scale = 1.0f;
					xnn = i.Attributes.GetNamedItem("scale");
					if(xnn != null)
					{
						scale = float.Parse (xnn.Value);
					}
					
					Vector3 TL = new Vector3((float)EnvironmentConstraints.OffsetX, (float)EnvironmentConstraints.OffsetZ + float.Parse(i.Attributes["z"].Value), (float)EnvironmentConstraints.OffsetY);
					Vector3 BR = TL + new Vector3( EnvironmentConstraints.Width, 0.0f, EnvironmentConstraints.Height);
					
					xnn = i.Attributes.GetNamedItem("tlx");
					if(xnn != null)
					{
						TL = new Vector3(float.Parse(i.Attributes["tlx"].Value), float.Parse (i.Attributes["z"].Value), float.Parse(i.Attributes["tly"].Value));
						BR = new Vector3(float.Parse(i.Attributes["brx"].Value), float.Parse(i.Attributes["z"].Value), float.Parse(i.Attributes["bry"].Value));
					}
					
					GameObject go = PreparePhoto(ID, Target, TL, BR, i.InnerText, scale);
					LoadDone = true;
				}
				else if(o == "svgmap")
				{
					// Raises the offset's y by the environment height and stores the new boxed
					// copy before the SVG coroutine starts.
					AssetOffset.y += EnvironmentConstraints.Height;
					sparams[4] = AssetOffset;
					
					StartCoroutine(RequestSVGModel(sparams));
					AssetOffset.z -= EnvironmentConstraints.Height;
					LoadDone = true;
				}
				else if(o == "ply")
				{
					StartCoroutine(RequestPLYModel(sparams));
					AssetOffset.z -= EnvironmentConstraints.Height;
					LoadDone = true;
				}
				else if(o == "fbx")
				{
					StartCoroutine(RequestFBXModel(sparams));
					AssetOffset.z -= EnvironmentConstraints.Height;
					LoadDone = true;
				}
				else if(o == "obj")
				{
					StartCoroutine(RequestOBJModel(sparams));
					AssetOffset.z -= EnvironmentConstraints.Height;
					LoadDone = true;
				}
			}	
			AnyEnvironments = true;
			if(!LoadDone) {
				StartCoroutine(RequestEnvironmentModel(sparams));
			}
			
		}
	
		// With no level nodes, nothing would ever reach FinishedLoadingEnvironmentPart, so the
		// flag is set here.
		if(!AnyEnvironments)
		{
			EnvironmentsLoaded = true;
		}
		
		Debug.Log ("Considering Loading Objects After Loading Environment(s)");
		// Scene objects are requested only if configuration has already been loaded.
		if(ConfigLoaded) {
			Debug.Log ("  Loading Objects...");
			object[] detailparams = new object[1];
			detailparams[0] = 1;
			StartCoroutine(RequestEnvironmentDetails());
		}
	}

	/// <summary>
	/// Tries getscene first and falls back to getvedetail when it returns an error. The raw reply
	/// is stored in VEDetails without parsing, and EnvironmentAsset takes AroundAsset.
	/// </summary>
	private IEnumerator RequestEnvironmentDetails()
	{
		Debug.Log ("Loading Environment Objects (New Method)...");
		Debug.Log("http://" + ServerName + "/api/ve/getscene?rels=no&val=yes&id=" + AroundAsset);
		WWW www = new WWW("http://" + ServerName + "/api/ve/getscene?rels=no&val=yes&id=" + AroundAsset);
		yield return www;
		
		if(!string.IsNullOrEmpty(www.error))
		{
		Debug.Log("Server Is Old - Trying Slower Method");
		Debug.Log("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset);
		www = new WWW("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&id=" + AroundAsset);
		yield return www;
		}
		
		EnvironmentAsset = AroundAsset;
	VEDetails = 	www.text ;
	}

	/// <summary>
	/// para is not read. The whole configuration reply goes to LoadSysConfig.
	/// </summary>
	private IEnumerator RequestSystemDetail(object[] para)
	{
		Debug.Log ("Loading System Information From " + "http://" + ServerName + "/api/getconfiguration");
		WWW www = new WWW("http://" + ServerName + "/api/getconfiguration");
		yield return www;
		LoadSysConfig(www.text);
		Debug.Log ("System Configuration Successfully Loaded.");
	}
	
	/// <summary>
	/// The same URL rule serves the PLY, FBX, OBJ and SVG loaders. A null para[1] fetches the whole
	/// model with Target left at 1, and otherwise id 7 with level 3 gives
	/// "getenvmodel?id=7&amp;level=3".
	/// </summary>
	private IEnumerator RequestEnvironmentModel(object[] para)
	{
		
		int ID = (int)para[0];
		int Target = 1;
		string url = string.Empty;
		if(para[1] == null) {
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
		}
		else {
			Target = (int)para[1];
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
		}
		
		Debug.Log ("Requesting Environment Model From " + url);
		WWW www = new WWW(url);
		yield return www;
		
		LoadEnvironment(www.text, Target, (string)para[2], (string)para[3]);
	}
	
	private IEnumerator RequestPLYModel(object[] para)
	{
		
		int ID = (int)para[0];
		int Target = 1;
		string url = string.Empty;
		if(para[1] == null) {
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
		}
		else {
			Target = (int)para[1];
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
		}
		
		Debug.Log ("Requesting Environment Model From " + url);
		WWW www = new WWW(url);
		yield return www;
		LoadPLYEnvironment(www.text, Target, (string)para[2], (string)para[3], (XmlNode)para[5]);
	}
	private IEnumerator RequestFBXModel(object[] para)
	{
		
		int ID = (int)para[0];
		int Target = 1;
		string url = string.Empty;
		if(para[1] == null) {
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
		}
		else {
			Target = (int)para[1];
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
		}
		
		Debug.Log ("Requesting Environment Model From " + url);
		WWW www = new WWW(url);
		yield return www;
		
		// The FBX loader gets the raw bytes, while the other formats get the reply as text.
		LoadFBXEnvironment(www.bytes, Target, (string)para[2], (string)para[3], (XmlNode)para[5]);
	}
	private IEnumerator RequestOBJModel(object[] para)
	{
		
		int ID = (int)para[0];
		int Target = 1;
		string url = string.Empty;
		if(para[1] == null) {
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
		}
		else {
			Target = (int)para[1];
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
		}
		
		Debug.Log ("Requesting Environment Model From " + url);
		WWW www = new WWW(url);
		yield return www;
		
		LoadOBJEnvironment(www.text, Target, (string)para[2], (string)para[3], (XmlNode)para[5]);
	}
	
	private IEnumerator RequestSVGModel(object[] para)
	{
		
		int ID = (int)para[0];
		int Target = 1;
		string url = string.Empty;
		if(para[1] == null) {
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID;
		}
		else {
			Target = (int)para[1];
			url = "http://" + ServerName + "/api/getenvmodel?id=" + ID + "&level=" + Target;
		}
		
		Debug.Log ("Requesting Environment Model From " + url);
		WWW www = new WWW(url);
		yield return www;
		
		// The SVG layer is built only when the Content-Type header is exactly image/svg+xml. Any
		// other reply leaves this level unbuilt.
		if(www.responseHeaders[("Content-Type")] == "image/svg+xml")
		{
			LoadSVGEnvironment(www.text, Target, (string)para[2], (Vector3)para[4], (string)para[3]);
		}
	}
	
	private IEnumerator RequestDetails(object[] para)
	{
		Debug.Log ("Requesting Details from " + "http://" + ServerName + "/api/getdetails?id=" + EnvironmentAsset);
		WWW www = new WWW("http://" + ServerName + "/api/getdetails?id=" + EnvironmentAsset);
		yield return www;
	}
	
	/// <summary>
	/// Unity's plane primitive is 10×10 units, hence the division by 10. Bounds 200×100 with y 0
	/// give Size (200,1,100), position (100,Z,50) and scale (20,0.1,10). With YAxis "down",
	/// position z becomes -50 while scale uses the absolute value.
	/// </summary>
	private GameObject PrepareMap(int env, int lyr, float Z, string Name, float Scaling = 1.0f)
	{
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
		go.GetComponent<Collider>().enabled = false;
		
		Vector3 Size = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);
		if(Size.y == 0) {
			Size.y = 1;
		}
		
		if(YAxis == "down")
		{
		Size.z = -Size.z;
		}
		
		// Here scaling is applied before positioning, so the centre moves with the scale factor.
		Size *= Scaling;
				
		go.transform.position = new Vector3(Size.x / 2.0f, Z, Size.z / 2.0f);
		go.transform.localScale = new Vector3(Size.x / 10.0f, Size.y / 10.0f, Mathf.Abs(Size.z) / 10.0f);
		go.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
		
		go.name = Name;
		go.layer = UnfadedLayer;
		Debug.Log ("Layer " + lyr + " is a MAP rather than a 3D model");
		
		go.tag = "Environment";
		EnvironmentObjects.Add(go);
		
		LevelUI lc = LevelControl.GetComponent<LevelUI>();
			lc.AddLevel(go, go.name, LevelUI.LevelDetail.LayerType.image);

		Material[] mat = new Material[1];
		mat[0] = RasterMapMaterial;
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		mr.materials = mat;

		Debug.Log ("Environment Load Complete - " + EnvironmentObjects.Count);
		
		// Planes are grouped by image URL, so levels sharing a URL through duplicateof are filled
		// by a single download.
		if(PhotoMapTextures == null)
		{
			PhotoMapTextures = new Dictionary<string, List<GameObject>>();
		}
		
		
		
		string URL = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";
		if(PhotoMapTextures.ContainsKey(URL))
		{
		PhotoMapTextures[URL].Add(go);
		}
		else
		{
		List<GameObject> Lgo = new List<GameObject>();
		Lgo.Add (go);
		PhotoMapTextures.Add(URL, Lgo);
		}
		
		FinishedLoadingEnvironmentPart();
		return go;
	}
	
	/// <summary>
	/// Completion fires only when the count equals EnvironmentsToLoad exactly. At that point the
	/// environment is marked loaded and textures are fetched.
	/// </summary>
	private void FinishedLoadingEnvironmentPart()
	{
		if(EnvironmentsToLoad == EnvironmentObjects.Count)
		{
			Debug.Log ("All Environments Done");
			EnvironmentsLoaded = true;
			AllEnvironmentsComplete();
			StartCoroutine(LoadMapTexture());
		}
	}
	/// <summary>
	/// Replaces the plane's mesh with a quad spanning TL to BR. Corners are passed to ARDIToUnity
	/// as (x, z, y), because height sits in their y.
	/// </summary>
	private GameObject PreparePhoto(int env, int lyr, Vector3 TL, Vector3 BR, string Name, float Scaling = 1.0f)
	{
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
		go.GetComponent<Collider>().enabled = false;
		
		Vector3 Size = BR - TL;
		if(Size.y == 0) {
			Size.y = 1;
		}
		
		if(YAxis == "down")
		{
		Size.z = -Size.z;
		}
		
		Vector3 t = EnvironmentConstraints.ARDIToUnity(new Vector3(TL.x, TL.z, TL.y));
		Vector3 t2 = EnvironmentConstraints.ARDIToUnity(new Vector3(BR.x, BR.z, BR.y));
		
		Mesh M;
		M = new Mesh();
		List<Vector3> vs = new List<Vector3>();
		List<int> tris = new List<int>();
		List<Vector2> uvs = new List<Vector2>();
		
		// Three vertices use t's height and only t2 uses its own, so the quad is flat when TL and
		// BR share a height. The t corner takes UV (0,1) and t2 takes (1,0).
		vs.Add(t);
		vs.Add(new Vector3(t.x, t.y, t2.z));
		vs.Add(t2);
		vs.Add(new Vector3(t2.x, t.y, t.z));
		
		
		tris.Add (0);
		tris.Add (2);
		tris.Add(1);
		tris.Add(0);
		tris.Add(3);
		tris.Add(2);
		
		uvs.Add(new Vector2(0.0f, 1.0f));
		uvs.Add(new Vector2(0.0f, 0.0f));
		uvs.Add(new Vector2(1.0f, 0.0f));
		uvs.Add(new Vector2(1.0f, 1.0f));
		
		M.SetVertices(vs);
		M.SetTriangles(tris, 0);
		M.SetUVs(0, uvs);
		M.RecalculateBounds();
		M.RecalculateNormals();


		M.name = "CustomImage";
		
		go.GetComponent<MeshFilter>().mesh = M;
		
		Size *= Scaling;
		// Identity scale and rotation, because the vertices already hold converted coordinates.
		go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		go.transform.localRotation = Quaternion.identity;
		
		go.name = Name;
		go.layer = UnfadedLayer;
		Debug.Log ("Layer " + lyr + " is a MAP rather than a 3D model");
		
		go.tag = "Environment";
		EnvironmentObjects.Add(go);
		
		LevelUI lc = LevelControl.GetComponent<LevelUI>();
			lc.AddLevel(go, Name, LevelUI.LevelDetail.LayerType.photo);

		Material[] mat = new Material[1];
		mat[0] = PhotoMapMaterial;
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		mr.materials = mat;

		Debug.Log ("Environment Load Complete - " + EnvironmentObjects.Count);
		
		if(PhotoMapTextures == null)
		{
			PhotoMapTextures = new Dictionary<string, List<GameObject>>();
		}
		
		string URL = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";
		if(PhotoMapTextures.ContainsKey(URL))
		{
		PhotoMapTextures[URL].Add(go);
		}
		else
		{
		List<GameObject> Lgo = new List<GameObject>();
		Lgo.Add (go);
		PhotoMapTextures.Add(URL, Lgo);
		}
		
		FinishedLoadingEnvironmentPart();
		return go;
	}
	
		/// <summary>
		/// This overload spans the whole bounds like PrepareMap but with the photo material and
		/// layer type. Position is set before Scaling is applied, so only the size grows.
		/// </summary>
		private GameObject PreparePhoto(int env, int lyr, float Z, string Name, float Scaling = 1.0f)
	{
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Plane);
		go.GetComponent<Collider>().enabled = false;
		
		Vector3 Size = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);
		if(Size.y == 0) {
			Size.y = 1;
		}
		
		if(YAxis == "down")
		{
		Size.z = -Size.z;
		}
				
		go.transform.position = new Vector3(Size.x / 2.0f, Z, Size.z / 2.0f);
		Size *= Scaling;
		go.transform.localScale = new Vector3(Size.x / 10.0f, Size.y / 10.0f, Mathf.Abs(Size.z) / 10.0f);
	
		go.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
		
		go.name = Name;
		go.layer = UnfadedLayer;
		Debug.Log ("Layer " + lyr + " is a MAP rather than a 3D model");
		
		go.tag = "Environment";
		EnvironmentObjects.Add(go);
		
		LevelUI lc = LevelControl.GetComponent<LevelUI>();
			lc.AddLevel(go, Name, LevelUI.LevelDetail.LayerType.photo);

		Material[] mat = new Material[1];
		mat[0] = PhotoMapMaterial;
		MeshRenderer mr = go.GetComponent<MeshRenderer>();
		mr.materials = mat;

		Debug.Log ("Environment Load Complete - " + EnvironmentObjects.Count);
		
		if(PhotoMapTextures == null)
		{
			PhotoMapTextures = new Dictionary<string, List<GameObject>>();
		}
		
		string URL = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";
		if(PhotoMapTextures.ContainsKey(URL))
		{
		PhotoMapTextures[URL].Add(go);
		}
		else
		{
		List<GameObject> Lgo = new List<GameObject>();
		Lgo.Add (go);
		PhotoMapTextures.Add(URL, Lgo);
		}
		
		FinishedLoadingEnvironmentPart();
		return go;
	}
	
	/// <summary>
	/// URLs are downloaded one after another. Each texture is compressed once and then shared by
	/// every plane in its group.
	/// </summary>
	private IEnumerator LoadMapTexture()
	{
		if(PhotoMapTextures != null)
		{
		foreach (KeyValuePair<string, List<GameObject>> Keys in PhotoMapTextures)
		{
			
			
		string URL = Keys.Key;
		Debug.Log ("Getting Environment Texture: " + URL);
			
			
			WWW www = new WWW(URL);
			yield return www;
			
			Texture2D tex2 = www.texture;
			tex2.Compress(true);
			tex2.anisoLevel = 4;
			foreach(GameObject go in Keys.Value)
			{
				Renderer mr = go.GetComponent<Renderer>();
				
				mr.material.SetTexture("_MainTex", tex2);
				// The render queue rises with the plane's centre z: centre z 42.7 gives 3052, and
				// the int cast truncates, so -3.5 gives -3. Planes with larger z therefore draw
				// later.
				mr.material.renderQueue = 3010 + (int)mr.bounds.center.z;
				ShaderHistory.UpdateBaseMaterials(mr.gameObject, false);
			}
		}
		}

	}
}
