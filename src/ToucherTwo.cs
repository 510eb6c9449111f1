/*
 * Offers a context menu for a clicked marker and carries out the chosen entry. Update raycasts on
 * a left click and stores the hit MarkerDetail in MD. It adds options according to which XML
 * elements the marker has, then shows the menu with this object as raiser. InteractionMenu calls
 * SelectedMenuItem with the chosen label, which acts on MD and cancels the menu. PinAll turns the
 * marker's measurement properties into pinned SharedVariables.
 */
using System.Xml;
using UnityEngine;

public class ToucherTwo : MonoBehaviour, EscapableAction, IMenuRaiser {
	private MarkerDetail MD;
	
	/// <summary>
	/// Labels are compared to the exact strings added in Update; IM.Cancel runs after any label,
	/// matched or not.
	/// </summary>
	public void SelectedMenuItem(string S){
		if(S == "Lock In View"){
			UnifiedMarkerTracking.FakeScan(MD.AssetID, null);
		}
		
		if(S == "Show Dashboard"){
			Application.OpenURL("http://" + UnifiedMarkerTracking.UMT.ServerName + "/assets/ddashboard.php?id=" + MD.AssetID);
		}
		
		if(S == "Show Media"){
			Application.OpenURL("http://" + UnifiedMarkerTracking.UMT.ServerName + "/assets/dmedia.php?id=" + MD.AssetID);
		}
		
		if(S == "Pin All"){
			PinAll();
		}
		
		InteractionMenu IM = Camera.main.GetComponent<InteractionMenu>();
		IM.Cancel();
	}
	
	private void PinAll(){
		
		if(MD != null){
			Debug.Log(MD.XmlProperties.InnerXml);
		}
		
		// Only the first name element and the first properties element are read.
		string Name = MD.XmlProperties.GetElementsByTagName("name")[0].InnerText;
		
		GameObject G = new GameObject();
		G.name = Name;
		
		XmlNodeList XNL = MD.XmlProperties.GetElementsByTagName("properties");
		
		if(XNL.Count > 0){
			foreach(XmlNode N in XNL[0].ChildNodes){
				// Each child typed MEASUREMENT gets its own SharedVariable on the new object. It
				// is filled from its measurement, units, min and max children and then pinned.
				if(N.Attributes["type"].Value == "MEASUREMENT"){
					Debug.Log("Got A Measurement - " + N.Attributes["name"].Value);
					
					SharedVariable SV = G.AddComponent<SharedVariable>();
					
					SV.Name = N.Attributes["name"].Value;
					
					foreach(XmlNode N2 in N.ChildNodes){
						if(N2.Name == "measurement"){
							// Value is set only when the measurement carries an external
							// attribute, which also registers SV with DynamicServerSource.
							XmlNode Types = N2.Attributes.GetNamedItem("external");
							
							if(Types != null){
								DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								
								DSS.AddData(SV, Types.Value, true);
								
								SV.Value = N2.InnerText;
							}
							
							continue;
						}
						if(N2.Name == "units"){
							// Units become a format suffix, so "kg" gives "{0}kg".
							SV.Format = "{0}" + N2.InnerText;
							
							continue;
						}
						if(N2.Name == "min"){
							// TryParse sets Minimum to 0 when the text is not a number; max
							// behaves the same way.
							float.TryParse(N2.InnerText, out SV.Minimum);
							
							continue;
						}
						if(N2.Name == "max"){
							float.TryParse(N2.InnerText, out SV.Maximum);
							
							continue;
						}
					}
					
					PinSet.Pin(SV);
				}
			}
		}
	}
	
	void Update () {
		if(Input.GetMouseButtonDown(0)){
			Ray R = Camera.main.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0));
			
			RaycastHit Hit;
			
			if(Physics.Raycast(R, out Hit, 50000)){
				MarkerDetail HitMD = Hit.collider.gameObject.GetComponent<MarkerDetail>();
				
				if(HitMD == null){
					return;
				}
				
				MD = HitMD;
				
				InteractionMenu IM = Camera.main.GetComponent<InteractionMenu>();
			
				IM.Clear();
				
				// These two options are always offered; the rest depend on secondaries, media and
				// properties elements being present.
				IM.AddOption("Lock In View");
				
				IM.AddOption("Show Dashboard");
				
				XmlNodeList XNL = MD.XmlProperties.GetElementsByTagName("secondaries");
				
				if(XNL.Count > 0){
					IM.AddOption("Show All Values");
				}
				
				XNL = MD.XmlProperties.GetElementsByTagName("media");
				
				if(XNL.Count > 0){
					IM.AddOption("Show Media");
				}
				
				XNL = MD.XmlProperties.GetElementsByTagName("properties");
				
				if(XNL.Count > 0){
					IM.AddOption("Pin All");
				}
				
				IM.Show(this);
			}
		}
	}
	
	void EnableObjects(GameObject G){
		G.active = true;
		
		for(int i = 0; i < G.transform.childCount; i++){
			EnableObjects(G.transform.GetChild(i).gameObject);
		}
	}
	
	void DisableObjects(GameObject G){
		for(int i = 0; i < G.transform.childCount; i++){
			DisableObjects(G.transform.GetChild(i).gameObject);
		}
		
		G.active = false;
	}
	
	public void Escaped()
	{
	}
}
