/*
 * Drives a cascading appearance picker for one asset and previews the result. Start reads the
 * session from InterScene.Core and asks /api/getmodels for the first list. From then on, each
 * *Chosen handler starts a coroutine whose Load* method refills the next dropdown in the chain
 * category, type, style, model, skin. Picking a model downloads its mesh into G, and skin and
 * colour choices are painted onto G's renderers. The Picked* names stop a repeat choice from
 * fetching again, ModelLookup and SkinLookup turn dropdown indexes into numeric IDs, and
 * DefaultModel, DefaultSkin and DefaultColour hold what SaveMyChanges sends back as
 * model|skin|colour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class AppearanceEditor : MonoBehaviour
{
	/// <summary>
	/// Overwritten in Start from InterScene.Core.FocusAsset, then used in the initial list request
	/// and in the save request.
	/// </summary>
	public int AssetID = 7;
	/// <summary>
	/// Assigned to every MeshRenderer of a freshly loaded model, before paint and skin textures are
	/// set on it.
	/// </summary>
	public Material AssetMaterial;
	
	public Transform Base;
	/// <summary>
	/// Shown only when ChangeModel receives "-1".
	/// </summary>
	public GameObject Placeholder;
	
	/// <summary>
	/// The three Default fields hold the current selection: a numeric model ID, a numeric skin ID
	/// that is later parsed with int.Parse, and a hex colour with or without '#'.
	/// </summary>
	public string DefaultModel = "5";
	public string DefaultSkin = "20";
	public string DefaultColour = "#2222EE";
	
	string ServerName;
	
	/// <summary>
	/// Each Picked field holds the name the server marked "selected", or is emptied when a higher
	/// level changes; a Get*List coroutine skips its request when the dropdown text equals it.
	/// </summary>
	string PickedCategory = string.Empty;
	string PickedType = string.Empty;
	string PickedStyle = string.Empty;
	string PickedModel = string.Empty;
	
	public Dropdown CategoryDrop;
	public Dropdown TypeDrop;
	public Dropdown StyleDrop;
	public Dropdown ModelDrop;
	public Dropdown SkinDrop;
	
	string Auth = string.Empty;
	
	/// <summary>
	/// The current preview object; null until the first model loads and again after ChangeModel
	/// destroys it.
	/// </summary>
	GameObject G;
	
	public GameObject Container;
	
	/// <summary>
	/// -1 means no rotation is animating; any other value makes Update slerp the main camera from
	/// FromRot to ToRot.
	/// </summary>
	float CameraFocusTime = -1;
	Quaternion FromRot;
	Quaternion ToRot;
	
	public GameObject ColourButton;
	public GameObject ColourEditor;
	
	/// <summary>
	/// ModelLookup keys start at 1 because ModelDrop index 0 is "[SELECT]"; SkinLookup keys start
	/// at 0 because SkinDrop has no placeholder entry.
	/// </summary>
	Dictionary<int,int> ModelLookup = new Dictionary<int,int>();
	Dictionary<int,int> SkinLookup = new Dictionary<int,int>();
	
	// Use this for initialization
	public void Start()
	{
		// ServerName must be set before GetCategoryList starts, because that coroutine builds its
		// URL from it.
		InterScene Core = InterScene.Core;
		ServerName = Core.ServerURL;
		AssetID = Core.FocusAsset;
		Core.AssetNumber = AssetID;
		Auth = Core.AuthKey;
		if (ServerName == string.Empty) // We're probably debugging in-editor, define a test-server!
		{
			SetServerName("localhost/s/exper");
		}
		StartCoroutine(GetCategoryList());
	}
	
	public void SetServerName(string S)
	{
		ServerName = S;
	}
	
	IEnumerator GetCategoryList()
	{
		WWW www;
		www = new WWW("http://" + ServerName + "/api/getmodels?asset=" + AssetID);
		
		yield return www;
		
		LoadCatList(www.text);
	}
	
	/// <summary>
	/// Handles three response shapes: no &lt;categories&gt; element fills only CategoryDrop from
	/// &lt;option&gt; elements; a &lt;categories&gt; child marked selected rebuilds all five
	/// dropdowns plus the existing values; otherwise CategoryDrop is filled from &lt;option&gt;
	/// elements with "[SELECT]" chosen.
	/// </summary>
	void LoadCatList(string S)
	{
		XmlDocument xmld = new XmlDocument();
		xmld.LoadXml(S);
		bool HasPicked = false;
		
		XmlNodeList nodes = xmld.GetElementsByTagName("categories");
		if (nodes.Count == 0)
		{
			nodes = xmld.GetElementsByTagName("option");
			
			CategoryDrop.ClearOptions();
			int Picked = 0;
			List<string> Options = new List<string>();
			int Offset = 0;
			Options.Add("[SELECT]");
			foreach (XmlNode node in nodes)
			{
				// Offset is incremented before use so it lines up with dropdown indexes after
				// "[SELECT]"; for example, a third option carrying selected gives Picked = 3.
				Offset++;
				// Only the presence of a "selected" attribute counts, whatever its value.
				XmlNode S2 = node.Attributes.GetNamedItem("selected");
				if (S2 != null)
				{
					Picked = Offset;
					PickedCategory = node.InnerText;
				}
				Options.Add(node.InnerText);
			}
			CategoryDrop.AddOptions(Options);
			CategoryDrop.value = Picked;
			return;
		}
		
		// Only the first <categories> element is examined.
		foreach (XmlNode X in nodes[0].ChildNodes)
		{
			XmlNode S2 = X.Attributes.GetNamedItem("selected");
			if (S2 != null)
			{
				HasPicked = true;
			}
		}
		
		if (HasPicked == true)
		{
			CategoryDrop.ClearOptions();
			int Picked = 0;
			List<string> Options = new List<string>();
			int Offset = 0;
			Options.Add("[SELECT]");
			XmlNodeList nodes2 = xmld.GetElementsByTagName("categories");
			foreach (XmlNode X in nodes2[0].ChildNodes)
			{
				Offset++;
				XmlNode S2 = X.Attributes.GetNamedItem("selected");
				if (S2 != null)
				{
					Picked = Offset;
					PickedCategory = X.InnerText;
				}
				Options.Add(X.InnerText);
			}
			CategoryDrop.AddOptions(Options);
			CategoryDrop.value = Picked;
			
			// ChangeModel starts the mesh download, and this loop finishes setting DefaultSkin and
			// DefaultColour before that coroutine resumes, so LoadObject applies them when the
			// mesh arrives.
			nodes2 = xmld.GetElementsByTagName("existing");
			foreach (XmlNode X in nodes2[0].ChildNodes)
			{
				if (X.Name == "model")
				{
					ChangeModel(X.InnerText);
					DefaultModel = X.InnerText;
				}
				if (X.Name == "skin")
				{
					DefaultSkin = X.InnerText;
				}
				if (X.Name == "colour")
				{
					DefaultColour = X.InnerText;
					// HexToRGB strips a leading '#', so the server value can be used as is.
					ColourButton.GetComponent<Image>().color = HexToRGB(DefaultColour);
					ColourEditor.GetComponent<ColorPicker>().CurrentColor = HexToRGB(DefaultColour);
				}
			}
			
			TypeDrop.ClearOptions();
			Picked = 0;
			Options = new List<string>();
			Offset = 0;
			Options.Add("[SELECT]");
			nodes2 = xmld.GetElementsByTagName("types");
			foreach (XmlNode X in nodes2[0].ChildNodes)
			{
				Offset++;
				XmlNode S2 = X.Attributes.GetNamedItem("selected");
				if (S2 != null)
				{
					Picked = Offset;
					PickedType = X.InnerText;
				}
				Options.Add(X.InnerText);
			}
			TypeDrop.AddOptions(Options);
			TypeDrop.value = Picked;
			TypeDrop.interactable = true;
			
			StyleDrop.ClearOptions();
			Picked = 0;
			Options = new List<string>();
			Offset = 0;
			Options.Add("[SELECT]");
			nodes2 = xmld.GetElementsByTagName("styles");
			foreach (XmlNode X in nodes2[0].ChildNodes)
			{
				Offset++;
				XmlNode S2 = X.Attributes.GetNamedItem("selected");
				if (S2 != null)
				{
					Picked = Offset;
					PickedStyle = X.InnerText;
				}
				Options.Add(X.InnerText);
			}
			StyleDrop.AddOptions(Options);
			StyleDrop.value = Picked;
			StyleDrop.interactable = true;
			
			ModelDrop.ClearOptions();
			Picked = 0;
			Options = new List<string>();
			Offset = 0;
			Options.Add("[SELECT]");
			nodes2 = xmld.GetElementsByTagName("versions");
			foreach (XmlNode X in nodes2[0].ChildNodes)
			{
				Offset++;
				XmlNode S2 = X.Attributes.GetNamedItem("selected");
				if (S2 != null)
				{
					Picked = Offset;
					PickedModel = X.InnerText;
				}
				Options.Add(X.InnerText);
				// X.Attributes["value"] is null when the attribute is missing, which throws here;
				// int.Parse throws on non-numeric text.
				ModelLookup.Add(Offset, int.Parse(X.Attributes["value"].Value));
			}
			ModelDrop.AddOptions(Options);
			ModelDrop.value = Picked;
			ModelDrop.interactable = true;
			
			SkinDrop.ClearOptions();
			Picked = 0;
			Options = new List<string>();
			// Starting at -1 makes the first skin index 0, matching a SkinDrop with no "[SELECT]"
			// entry.
			Offset = -1;
			nodes2 = xmld.GetElementsByTagName("skins");
			foreach (XmlNode X in nodes2[0].ChildNodes)
			{
				Offset++;
				XmlNode S2 = X.Attributes.GetNamedItem("selected");
				if (S2 != null)
				{
					Picked = Offset;
				}
				Options.Add(X.InnerText);
				SkinLookup.Add(Offset, int.Parse(X.Attributes["value"].Value));
			}
			SkinDrop.AddOptions(Options);
			SkinDrop.value = Picked;
			SkinDrop.interactable = true;
		}
		else
		{
			// No entry is marked selected, so the user starts from a bare category list.
			CategoryDrop.ClearOptions();
			List<string> Options = new List<string>();
			int Offset = 0;
			Options.Add("[SELECT]");
			XmlNodeList nodes2 = xmld.GetElementsByTagName("option");
			foreach (XmlNode X in nodes2)
			{
				Options.Add(X.InnerText);
				Offset++;
			}
			CategoryDrop.AddOptions(Options);
			CategoryDrop.value = 0;
		}
	}
	
	public void Close()
	{
		// Loads the first scene in the build settings; SaveMyChanges calls this after the server
		// answers.
		Application.LoadLevel(0);
	}
	
	/// <summary>
	/// Option texts starting with '[' are placeholders ("[SELECT]", "[WAITING]"), and picking one
	/// disables every lower dropdown. Otherwise the lower lists show "[WAITING]" until the fetched
	/// types arrive; an empty option text would throw on Name[0].
	/// </summary>
	public void CategoryChosen()
	{
		int id = CategoryDrop.value;
		string Name = CategoryDrop.options[id].text;
		if (Name[0] == '[')
		{
			TypeDrop.interactable = false;
			StyleDrop.interactable = false;
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
			return;
		}
		StartCoroutine(GetTypeList());
		List<string> list = new List<string>();
		list.Add("[WAITING]");
		ModelDrop.ClearOptions();
		ModelDrop.AddOptions(list);
		StyleDrop.interactable = false;
		StyleDrop.ClearOptions();
		StyleDrop.AddOptions(list);
		ModelDrop.interactable = false;
		SkinDrop.interactable = false;
		SkinDrop.ClearOptions();
		SkinDrop.AddOptions(list);
	}
	
	/// <summary>
	/// When the category equals PickedCategory nothing is fetched and TypeDrop keeps its contents.
	/// Otherwise all four Picked names are cleared so each lower level fetches again. Only spaces
	/// are escaped in the query.
	/// </summary>
	IEnumerator GetTypeList()
	{
		int id = CategoryDrop.value;
		string Name = CategoryDrop.options[id].text;
		if (Name != PickedCategory)
		{
			PickedCategory = string.Empty;
			PickedType = string.Empty;
			PickedStyle = string.Empty;
			PickedModel = string.Empty;
			WWW www;
			www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + Name.Replace(" ", "%20"));
			yield return www;
			LoadTypeList(www.text);
		}
	}
	
	/// <summary>
	/// Index 0 ("[SELECT]") is left chosen, so the user must pick a type before styles load.
	/// </summary>
	void LoadTypeList(string S)
	{
		XmlDocument xmld = new XmlDocument();
		xmld.LoadXml(S);
		TypeDrop.ClearOptions();
		List<string> Options = new List<string>();
		int Offset = 0;
		Options.Add("[SELECT]");
		XmlNodeList nodes = xmld.GetElementsByTagName("option");
		foreach (XmlNode node in nodes)
		{
			Options.Add(node.InnerText);
			Offset++;
		}
		TypeDrop.interactable = true;
		TypeDrop.AddOptions(Options);
		TypeDrop.value = 0;
	}
	
	public void TypeChosen()
	{
		int id = TypeDrop.value;
		string Name = TypeDrop.options[id].text;
		if (Name[0] == '[')
		{
			StyleDrop.interactable = false;
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
			return;
		}
		StartCoroutine(GetStyleList());
		List<string> list = new List<string>();
		list.Add("[WAITING]");
		ModelDrop.ClearOptions();
		ModelDrop.AddOptions(list);
		ModelDrop.interactable = false;
		SkinDrop.ClearOptions();
		SkinDrop.AddOptions(list);
		SkinDrop.interactable = false;
	}
	
	/// <summary>
	/// Sends both category and type because the server query is cumulative; clears PickedType and
	/// the levels below it before fetching.
	/// </summary>
	IEnumerator GetStyleList()
	{
		int id = CategoryDrop.value;
		string CName = CategoryDrop.options[id].text;
		id = TypeDrop.value;
		string TName = TypeDrop.options[id].text;
		if (TName != PickedType)
		{
			PickedType = string.Empty;
			PickedStyle = string.Empty;
			PickedModel = string.Empty;
			Debug.Log("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20"));
			WWW www;
			www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20"));
			yield return www;
			Debug.Log(www.text);
			LoadStyleList(www.text);
		}
	}
	
	void LoadStyleList(string S)
	{
		XmlDocument xmld = new XmlDocument();
		xmld.LoadXml(S);
		StyleDrop.ClearOptions();
		List<string> Options = new List<string>();
		int Offset = 0;
		Options.Add("[SELECT]");
		XmlNodeList nodes = xmld.GetElementsByTagName("option");
		foreach (XmlNode node in nodes)
		{
			Options.Add(node.InnerText);
			Offset++;
		}
		StyleDrop.interactable = true;
		StyleDrop.AddOptions(Options);
		StyleDrop.value = 0;
	}
	
	public void StyleChosen()
	{
		int id = StyleDrop.value;
		string Name = StyleDrop.options[id].text;
		if (Name[0] == '[')
		{
			ModelDrop.interactable = false;
			SkinDrop.interactable = false;
			return;
		}
		StartCoroutine(GetModelList());
		SkinDrop.interactable = false;
	}
	
	/// <summary>
	/// Unlike the two levels above, this leaves PickedStyle and PickedModel as they are when
	/// fetching.
	/// </summary>
	IEnumerator GetModelList()
	{
		int id = CategoryDrop.value;
		string CName = CategoryDrop.options[id].text;
		id = TypeDrop.value;
		string TName = TypeDrop.options[id].text;
		id = StyleDrop.value;
		string SName = StyleDrop.options[id].text;
		if (SName != PickedStyle)
		{
			Debug.Log("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20"));
			WWW www;
			www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20"));
			yield return www;
			Debug.Log(www.text);
			LoadModelList(www.text);
		}
	}
	
	/// <summary>
	/// ModelLookup is replaced so its keys 1..n match the new dropdown indexes; index 0 has no
	/// entry.
	/// </summary>
	void LoadModelList(string S)
	{
		XmlDocument xmld = new XmlDocument();
		xmld.LoadXml(S);
		ModelDrop.ClearOptions();
		ModelLookup = new Dictionary<int,int>();
		ModelLookup.Clear();
		List<string> Options = new List<string>();
		int Offset = 0;
		Options.Add("[SELECT]");
		XmlNodeList nodes = xmld.GetElementsByTagName("option");
		foreach (XmlNode node in nodes)
		{
			Offset++;
			Options.Add(node.InnerText);
			ModelLookup.Add(Offset, int.Parse(node.Attributes["value"].Value));
		}
		ModelDrop.interactable = true;
		ModelDrop.AddOptions(Options);
		ModelDrop.value = 0;
	}
	
	public void ModelChosen()
	{
		int id = ModelDrop.value;
		string Name = ModelDrop.options[id].text;
		if (Name[0] == '[')
		{
			SkinDrop.interactable = false;
			return;
		}
		// Stores the numeric ID, not the display text; for example, option 2 with value="37" makes
		// DefaultModel "37".
		DefaultModel = ModelLookup[ModelDrop.value].ToString();
		if (Name != PickedModel)
		{
			// The skin list and the mesh are fetched by two independent coroutines, so either may
			// finish first.
			StartCoroutine(GetSkinList());
			
			StartCoroutine(RequestObjectModel(ModelLookup[ModelDrop.value]));
		}
	}
	
	public void SaveChanges()
	{
		StartCoroutine(SaveMyChanges());
	}
	
	/// <summary>
	/// The value parameter joins model, skin and colour with '|'. '#' becomes %23 so it is not read
	/// as a URL fragment; for example, 5|20|%232222EE. The reply is only logged.
	/// </summary>
	IEnumerator SaveMyChanges()
	{
		WWW www;
		www = new WWW("http://" + ServerName + "/api/getmodels?asset=" + AssetID + "&value=" + DefaultModel + "|" + DefaultSkin + "|" + DefaultColour.Replace("#", "%23"));
		
		yield return www;
		Debug.Log("Saved: " + www.text);
		Close();
	}
	
	IEnumerator GetSkinList()
	{
		int id = CategoryDrop.value;
		string CName = CategoryDrop.options[id].text;
		id = TypeDrop.value;
		string TName = TypeDrop.options[id].text;
		id = StyleDrop.value;
		string SName = StyleDrop.options[id].text;
		id = ModelDrop.value;
		// MName is the numeric model ID from ModelLookup rather than the option text, and that ID
		// is what goes into the model parameter.
		string MName = ModelLookup[id].ToString();
		if (MName != PickedModel)
		{
			Debug.Log("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20") + "&model=" + MName.Replace(" ", "%20"));
			WWW www;
			www = new WWW("http://" + ServerName + "/api/getmodels?cat=" + CName.Replace(" ", "%20") + "&type=" + TName.Replace(" ", "%20") + "&style=" + SName.Replace(" ", "%20") + "&model=" + MName.Replace(" ", "%20"));
			yield return www;
			Debug.Log(www.text);
			LoadSkinList(www.text);
		}
	}
	
	/// <summary>
	/// Entry 0 is selected at once; SkinLookup is cleared so its keys match the new indexes.
	/// </summary>
	void LoadSkinList(string S)
	{
		XmlDocument xmld = new XmlDocument();
		xmld.LoadXml(S);
		SkinDrop.ClearOptions();
		SkinLookup.Clear();
		List<string> Options = new List<string>();
		int Offset = -1;
		XmlNodeList nodes = xmld.GetElementsByTagName("option");
		foreach (XmlNode node in nodes)
		{
			Offset++;
			Options.Add(node.InnerText);
			SkinLookup.Add(Offset, int.Parse(node.Attributes["value"].Value));
		}
		SkinDrop.interactable = true;
		SkinDrop.AddOptions(Options);
		SkinDrop.value = 0;
	}
	
	public void SkinChosen()
	{
		// Maps the dropdown index to a skin ID and starts the diffuse and surface downloads side
		// by side.
		int id = SkinLookup[SkinDrop.value];
		StartCoroutine(RequestSkinDiffuse(id));
		StartCoroutine(RequestSkinSurface(id));
		DefaultSkin = id.ToString();
	}
	
	/// <summary>
	/// The response text goes to LoadObject without an error check.
	/// </summary>
	IEnumerator RequestObjectModel(int ID)
	{
		Debug.Log("Loading Object : http://" + ServerName + "/api/getobjmodel?id=" + ID.ToString());
		WWW www;
		www = new WWW("http://" + ServerName + "/api/getobjmodel?id=" + ID.ToString());
		
		yield return www;
		
		Debug.Log("Returned!");
		LoadObject(www.text);
	}
	
	IEnumerator RequestSkinDiffuse(int ID)
	{
		Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID.ToString() + ".png");
		WWW www;
		www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID.ToString() + ".png");
		yield return www;
		// On a failed download the renderers are left untouched. G is read when the response
		// arrives, so the texture lands on whatever object is current then.
		if (string.IsNullOrEmpty(www.error))
		{
			var renderers = G.GetComponentsInChildren<MeshRenderer>();
			foreach (var r in renderers)
			{
				// Reading r.material gives the renderer its own material instance, so the texture
				// affects only this object.
				r.material.SetTexture("_MainTex", www.texture);
			}
		}
	}
	
	IEnumerator RequestSkinSurface(int ID)
	{
		Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID.ToString() + ".png");
		WWW www;
		www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID.ToString() + ".png");
		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			var renderers = G.GetComponentsInChildren<MeshRenderer>();
			foreach (var r in renderers)
			{
				r.material.SetTexture("_Surfacing", www.texture);
			}
		}
	}
	
	/// <summary>
	/// Replaces G with a newly built object. A body whose first character is ';' goes to
	/// FBXCreator.CreateFromText and anything else to OBJCreator.CreateFromText; an empty string
	/// throws on S[0].
	/// </summary>
	void LoadObject(string S)
	{
		if (G != null)
		{
			Destroy(G);
		}
		Debug.Log("Loading Object from OBJ Model File...");
		Debug.Log(S);
		if (S[0] == ';')
		{
			G = FBXCreator.CreateFromText(S, false);
		}
		else
		{
			G = OBJCreator.CreateFromText(S, "AssetInfo", false);
		}
		MeshRenderer[] renderers = G.GetComponentsInChildren<MeshRenderer>();
		foreach (var r in renderers)
		{
			r.material = AssetMaterial;
		}
        G.transform.parent = Base.transform;
		G.transform.localPosition = Vector3.zero;
		float Max = 1;
		float Max2 = G.GetComponent<Renderer>().bounds.size.x;
		if (G.GetComponent<Renderer>().bounds.size.y > Max2)
		{
			Max2 = G.GetComponent<Renderer>().bounds.size.y;
		}
		if (G.GetComponent<Renderer>().bounds.size.z > Max2)
		{
			Max2 = G.GetComponent<Renderer>().bounds.size.z;
		}
        // Passing false keeps the local position rather than the world pose when moving under
        // Container.
        G.transform.SetParent(Container.transform, false);
		G.transform.localRotation = Quaternion.identity;
		
		G.transform.localScale = Vector3.one;
		foreach (var r in renderers)
		{
			// A green paint is set first, then ChangeColour(DefaultColour) below overwrites it.
			r.material.SetColor("_Paint", new Color(0, 1, 0, 1));
		}
		ChangeSkin(DefaultSkin);
		ChangeColour(DefaultColour);
		
		// The first renderer's bounds seed B, because a default Bounds sits at the origin and
		// Encapsulate would otherwise stretch it to include the origin.
		Bounds B = new Bounds();
		bool first = true;
        foreach (var r in renderers)
        {
            if (first)
            {
				B = new Bounds(r.bounds.center, r.bounds.extents * 2);
				first = false;
            }
            else
            {
                B.Encapsulate(r.bounds);
            }
        }
        // scale = 8 / largest full extent; for example, a widest side of 2 units gives scale 4, so
        // that side becomes 8 units. A zero-size mesh makes the scale infinite.
        var max = Mathf.Max(Mathf.Max(B.extents.x, B.extents.y), B.extents.z) * 2;
		var scale = 8 / max;
        // Subtracts the combined bounds centre from the object's world position and writes the
        // result as its local position, before scaling is applied.
        G.transform.localPosition = G.transform.position - B.center;
        Debug.Log("Total Magnitude: " + scale + " @ " + B.center + ", " + B.extents + ", " + max);
        G.transform.localScale = new Vector3(scale, scale, scale);
        CameraFocus();
	}
	
	public void ToggleColourEditor()
	{
		if (!ColourEditor.activeSelf)
		{
			ColourEditor.SetActive(true);
		}
		else
		{
			ColourEditor.SetActive(false);
		}
	}
	
	/// <summary>
	/// Copies the picker colour to the button swatch and the model; the Color overload of
	/// ChangeColour stores it as "#RRGGBB".
	/// </summary>
	public void ColourUpdated()
	{
		Image IM = ColourButton.GetComponent<Image>();
		ColorPicker CP = ColourEditor.GetComponent<ColorPicker>();
		IM.color = CP.CurrentColor;
		ChangeColour(CP.CurrentColor);
	}
	
	void CameraFocus()
	{
	}
	
	/// <summary>
	/// "-1" destroys the current object, shows Placeholder and downloads nothing. Any other value
	/// must parse as an int.
	/// </summary>
	public void ChangeModel(string ID)
	{
		if (G != null)
		{
			Destroy(G);
			G = null;
		}
		if (ID == "-1")
		{
			Placeholder.SetActive(true);
			return;
		}
		StartCoroutine(RequestObjectModel(int.Parse(ID)));
	}
	
	public void ChangeSkin(string S)
	{
		Debug.Log("Loading Skin!");
		// Both textures download at once and are applied to G when each one returns.
		StartCoroutine(RequestSkinDiffuse(int.Parse(S)));
		StartCoroutine(RequestSkinSurface(int.Parse(S)));
		DefaultSkin = S;
	}
	
	/// <summary>
	/// Strips '#' and upper-cases the rest so HexToInt matches A–F, but stores S unchanged, '#'
	/// included, in DefaultColour.
	/// </summary>
	public void ChangeColour(string S)
	{
		string T = S;
		if (S[0] == '#')
		{
			T = S.Substring(1);
		}
		Color SelectedColor = HexToRGB(T.ToUpper());
		var renderers = G.GetComponentsInChildren<MeshRenderer>();
		foreach (var r in renderers)
		{
			r.material.SetColor("_Paint", SelectedColor);
		}
		DefaultColour = S;
	}
	
	void ChangeColour(Color C)
	{
		// With no object loaded the call returns early, so DefaultColour keeps its previous value.
		if (G == null)
		{
			return;
		}
		var renderers = G.GetComponentsInChildren<MeshRenderer>();
		foreach (var r in renderers)
		{
			r.material.SetColor("_Paint", C);
		}
		DefaultColour = RGBToHex(C);
	}
	
	public string GetConnections()
	{
		return string.Empty;
	}
	
	/// <summary>
	/// val must be 0–15; any other value goes outside the digit string and throws.
	/// </summary>
	string GetHex(int val)
	{
        string a = "0123456789ABCDEF";
		return string.Empty + a[val];
	}
	
	/// <summary>
	/// Only uppercase letters are recognised; any other character, lowercase included, maps to 0,
	/// so "ee" reads as 0.
	/// </summary>
	int HexToInt(char hex)
	{
		switch (hex)
		{
		case '0':
			return 0;
		case '1':
			return 1;
		case '2':
			return 2;
		case '3':
			return 3;
		case '4':
			return 4;
		case '5':
			return 5;
		case '6':
			return 6;
		case '7':
			return 7;
		case '8':
			return 8;
		case '9':
			return 9;
		case 'A':
			return 10;
		case 'B':
			return 11;
		case 'C':
			return 12;
		case 'D':
			return 13;
		case 'E':
			return 14;
		case 'F':
			return 15;
		default:
			return 0;
		}
	}
	
	/// <summary>
	/// Needs at least six hex digits after an optional '#'; alpha is always 1. For "#2222EE": r =
	/// (2 + 2*16)/255 = 34/255 ≈ 0.133, g is the same, and b = (14 + 14*16)/255 = 238/255 ≈ 0.933.
	/// </summary>
	Color HexToRGB(string color)
	{
		// remove the # at the front
		if (color[0] == '#')
		{
			color = color.Substring(1);
		}
		
		float r = (HexToInt(color[1]) + HexToInt(color[0]) * 16) / 255.0f;
		float g = (HexToInt(color[3]) + HexToInt(color[2]) * 16) / 255.0f;
		float b = (HexToInt(color[5]) + HexToInt(color[4]) * 16) / 255.0f;
		Color C = new Color();
		C.r = r;
		C.g = g;
		C.b = b;
		C.a = 1f;
		return C;
	}
	
	string RGBToHex(Color c)
	{
        string hex;
        // Each channel is scaled to 0–255 and truncated, for example 0.5 → 127.5 → 127 → "7F".
        hex = ((byte)(c.r * 255f)).ToString("X2") + ((byte)(c.g * 255f)).ToString("X2") + ((byte)(c.b * 255f)).ToString("X2");
        return "#" + hex;
    }
	
	void Update()
	{
		if (CameraFocusTime != -1)
		{
			// Delta is 0 one second before CameraFocusTime and 1 at it. SmoothStep clamps values
			// past 1, and a negative Delta snaps straight to ToRot and stops the animation by
			// resetting the time to -1.
			float Delta = 1 - (CameraFocusTime - Time.time);
			if (Delta < 0)
			{
				Camera.main.transform.localRotation = ToRot;
				CameraFocusTime = -1;
			}
			else
			{
				Camera.main.transform.localRotation = Quaternion.Slerp(FromRot, ToRot, Mathf.SmoothStep(0, 1, Delta));
			}
		}
	}
}
