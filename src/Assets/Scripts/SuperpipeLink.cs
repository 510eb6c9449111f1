using UnityEngine;

/// <summary>
/// Bindable 'point' to a single superpipe
/// </summary>
public class SuperpipeLink : MonoBehaviour, ISharedPropertyUser {
	
	public Superpipe Pipe; // Parent Superpipe
	private SharedVariable SVar; // Current property bound to
	public bool Active = false; // Has it been tapped.
	public float ScaleMult = 1f; // Scale of the pipe
	public float Amount = 1f; // Used to define how full this pipe should be ( 1 = full )
	public bool RightAngles = true; // dont use in production
	public GameObject PropertySource; // Source game object for the property
	private string BoundTo = string.Empty; // Local string to see if its updated
	private GameObject Indicator; // If active, the indicator instance
	private bool WasActive = false; // Linked to Active
	private float ClosestDistance = 9999f; // Nearest distance
	
	/// <summary>
	/// Information for the 'tapping' process
	/// </summary>
	private Vector3 ClosestPoint;
	private PipeElement ClosestA;
	private PipeElement ClosestB;
	private PipeElement TapPoint;
	
	[HideInInspector]
	public PipeElement Element;
	
	// Use this for initialization
	void Start () {}
	
	void Update () {
		// WasActive is only set once the pipe is enabled, so activation is retried every frame
		// until then.
		if(!WasActive  && Active){ // If this gets turned on
			if(Pipe.enabled){
				AddPoint();
				WasActive = Active;
			}
		}else if(WasActive && !Active){ // If it was turned off
			Remove();
			WasActive = false;
			Active = false;
		}else if(Active && !Pipe.enabled){ // If it was disabled
			Remove();
			WasActive = false;
			Active = false;
		}
		if(Active && BoundTo!=Pipe.ActivePropertyName){ // Called if the property you are watching has changed
			UpdateBindings();
		}
	}
	
	/// <summary>
	/// Updates the property this 'pipe' it bound to. "Subscribes" it.
	/// </summary>
	public void UpdateBindings(){
		// Depend registers both the game object and this component, so both must be unsubscribed.
		if(SVar != null){ // Unsubscribes old if there was one
			SVar.Unsubscribe(this.gameObject);
			SVar.Unsubscribe(this);
		}
		if(Pipe.ActivePropertyName == string.Empty){ return; }
		
		string ActiveName = Pipe.ActivePropertyName;
		if(PropertySource != null){ // If there is a 'property source' then add its name ot it for clearer searching
			ActiveName = PropertySource.name+"."+ActiveName;
		}
		SVar = InteractionSystem.Depend(this.gameObject, this, ActiveName); // subscribe
		// Recorded even if Depend returned null, so Update does not retry until the pipe's
		// property name changes.
		BoundTo = Pipe.ActivePropertyName; // update local
		// The indicator is created once and kept across rebinds; only Remove destroys it.
		if(SVar!=null && Pipe.Indicator != null && Indicator == null){ // Creates the indicator for this pipe
			Indicator = Instantiate(Pipe.Indicator);
			Indicator.transform.parent = this.transform;
			Indicator.transform.localPosition = Vector3.zero;
		}
		PropertyUpdated();
	}
	
	/// <summary>
	/// Calls AddPoint()
	/// </summary>
	public void CreateLink(){
		if(!WasActive){
			Active = true;
			WasActive = true;
			AddPoint();
		}
	}
	
	/// <summary>
	/// Creates an indicator point that is linked to the active pipe
	/// </summary>
	private void AddPoint(){
		ClosestDistance = 9999f;
		GetClosestLine(Pipe.BaseElement);
		
		// Still at the start value means no segment was found closer than 9999 units, or the base
		// has no children, so nothing is spliced.
		if(ClosestDistance == 9999f){
			return;
		}
		
		GameObject S = new GameObject();
		S.transform.position = ClosestPoint;
		S.name = this.gameObject.name+" Tapping Point";
		
		PipeElement PSplit = new PipeElement();
		PSplit.Element = S;
		PSplit.Parent = ClosestA;
		PSplit.Children = new PipeElement[2];
		PSplit.Children[0] = ClosestB;
		TapPoint = PSplit;
		
		for(int i = 0; i < ClosestA.Children.Length; i++){
			if(ClosestA.Children[i] == ClosestB){
				ClosestA.Children[i] = PSplit;
			}
		}
		ClosestB.Parent = PSplit;
		
		PipeElement To = new PipeElement();
		To.Element = this.gameObject;
		To.Parent = PSplit;
		PSplit.Children[1] = To;
		Element = To;
		
		Pipe.UpdateNeeded = true;
		
		if(Pipe.TerminationPoint != null){
			MeshFilter M = this.GetComponent<MeshFilter>();
			if(M==null){
				M = this.gameObject.AddComponent<MeshFilter>();
			}
			M.sharedMesh = Pipe.TerminationPoint;
			
			MeshRenderer T = this.GetComponent<MeshRenderer>();
			
			if(T==null){
				T = this.gameObject.AddComponent<MeshRenderer>();
			}
			
			T.material = Pipe.GetComponent<Renderer>().material;
			// Termination mesh is sized at 0.2 of ScaleMult, so ScaleMult 2 gives 0.4.
			this.transform.localScale = new Vector3(0.2f*ScaleMult, 0.2f*ScaleMult, 0.2f*ScaleMult);
		}
	}
	
	/// <summary>
	/// Removes it from the pipe.
	/// </summary>
	public void Remove(){
		if(Active){
			MeshFilter M = this.GetComponent<MeshFilter>();
			MeshRenderer T = this.GetComponent<MeshRenderer>();
			
			if(M!=null){
				Destroy(M);
			}
			if(T!=null){
				Destroy(T);
			}
			if(Element != null){
			// Undoes AddPoint: the grandparent takes back the split's first child, which was the
			// original element.
			Destroy(Element.Parent.Element); // Deletes it inside hierarchy
			PipeElement Grand = Element.Parent.Parent;
			for(int i = 0; i < Grand.Children.Length; i++){
				if(Grand.Children[i] == Element.Parent){
					Grand.Children[i] = Element.Parent.Children[0];
				}
			}
			Element.Parent.Children[0].Parent = Grand;
			Grand = null;
			Element = null;
			Pipe.UpdateNeeded = true;
			}
			
			if(SVar != null){
				SVar.Unsubscribe(this.gameObject);
				SVar.Unsubscribe(this);
				SVar = null;
			}
			BoundTo = string.Empty;
			if(Indicator != null){
				Destroy(Indicator);
				Indicator = null;
			}
			
			WasActive = false;
			Active = false;
		}
	}
	
	// Part of the 'drop down algorithm'
	private void GetClosestLine(PipeElement E){
		if(E.Children == null){ return; }
		for(int i = 0; i < E.Children.Length; i++){
			Vector3 P = GetClosestPoint(E.Element.transform.position, E.Children[i].Element.transform.position, this.transform.position);
			Vector3 Diff = P - this.transform.position;
			
			if(Diff.magnitude < ClosestDistance){
				ClosestDistance = Diff.magnitude;
				ClosestPoint = P;
				ClosestA = E;
				ClosestB = E.Children[i];
			}
			if(E.Children!=null){
				GetClosestLine(E.Children[i]);
			}
		}
	}
	
	// Part of the same algorithm, is better left to 3rd party's to explain.
	private Vector3 GetClosestPoint(Vector3 A, Vector3 B, Vector3 P) {
		Vector3 AB = B - A;
		Vector3 AP = P - A;
 
		// Projects P onto AB as a fraction along the segment, clamped to its ends. Example:
		// A=(0,0,0), B=(10,0,0), P=(4,3,0) gives 40/100=0.4, point (4,0,0).
		float TC = Vector3.Dot(AB, AP) / (AB.magnitude*AB.magnitude);
 
		if (TC < 0f) TC = 0f;
		if (TC > 1f) TC = 1f;
 
    	return A + TC * AB;
	}
	
	public void PropertyUpdated(){
		if(SVar!=null){
			float NewAmount = float.Parse(SVar.Value);
			// Only a real change flags the pipe, so repeated identical values cost no pipe update.
			if(Amount != NewAmount){ // If the amount has changed update it
				Amount = NewAmount;
				Pipe.ValueUpdateNeeded = true;
			}
			if(Indicator!=null){
				for(int i = 0; i < Indicator.transform.childCount; i++){ // Loop through childrean
					GameObject Child = Indicator.transform.GetChild(i).gameObject;
					// Indicator children are matched by the exact names "Name" and "Value".
					if(Child.name == "Name"){ // If this child is the name..
						TextMesh CNAME = Child.GetComponent<TextMesh>();
						if(CNAME.text != this.gameObject.name){ // If its a different name set it.
							CNAME.text = this.gameObject.name;
						}
					}
					if(Child.name == "Value"){ // If this is the value child
						TextMesh CVAL = Child.GetComponent<TextMesh>();
						CVAL.text = SVar.AsString();
					}
				}
			}
		}else{
			Amount = 0f;
		}
	}
	
	/// <summary>
	/// Sets the whole indicator hierarchy, not just its root, to follow this component's enabled
	/// state.
	/// </summary>
	private void Able(GameObject G, bool Active){
		G.active = Active;
		for(int i = 0; i < G.transform.childCount; i++){
			Able(G.transform.GetChild(i).gameObject, Active);
		}
	}
	void OnEnable(){
		if(Indicator != null){
			Able(Indicator, true);
		}
	}
	void OnDisable(){
		if(Indicator != null){
			Able(Indicator, false);
		}
	}
}
