using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps two kinds of rules and replays them every second frame: flow rules copy a source
/// variable's value onto a secondary copy held by a related object, and virtual meter rules set a
/// target to a source value minus the sum of several contributor values.
/// </summary>
public class PropertyFlowManager : MonoBehaviour {

	//Virtual Meters - Where something flows into more than 1 place, but we want to see how much
	//Only 1 virtual meter at a time. Considered virtual if other flows not all met
	//Added last. Gets all the flows, adds them up and sets 
	//Needs same variable to be common up the tree. Or some switches can mess you up

	private class FlowRule {
		public SharedVariable Property;
		public SharedVariable Target;
		public bool Transient = false;
		public FlowRule(SharedVariable A, SharedVariable B){
			Property = A;
			Target = B;
		}
	}

	/// <summary>
	/// Target receives Comparison minus the sum of all Contributors, clamped at zero, or "^" when
	/// any input cannot be read as a number.
	/// </summary>
	private class VirtualMeterRule {
		public SharedVariable Target;
		public SharedVariable Comparison;
		public SharedVariable[] Contributors;
	}

	/// <summary>
	/// A candidate for a virtual meter: the flowing property and one downstream object that it
	/// reaches through more than one branch.
	/// </summary>
	private class VMPoint{
		public SharedProperty Prop;
		public GameObject Ob;
		public VMPoint(SharedProperty P, GameObject O){
			Prop = P;
			Ob = O;
		}
	}

	private class Processed {
		public List<string> Tried = new List<string>();
	}

	private Dictionary<GameObject, Processed> ProcessedObjects;

	/// <summary>
	/// FlowMap registers a new property name as Averaged. Under Rate, a property that splits into
	/// more than one flow branch is not copied and its branches are recorded as virtual meter
	/// candidates instead.
	/// </summary>
	private enum FlowMode {Averaged,Rate};

	private InteractionSystem IS;

	private Dictionary<string, RelDetail> FlowRels;

	private Dictionary<string, FlowMode> VarModes;

	private bool ChangesApplied = false;

	private int runcount = 0;

	private List<FlowRule> Rules = new List<FlowRule>();

	private List<VirtualMeterRule> VMRules = new List<VirtualMeterRule>();

	/// <summary>
	/// Frames left before the next rule pass. Update counts it from 2 to 0, runs the rules and
	/// resets it, so the rules run on every second frame.
	/// </summary>
	private int cycler = 2;

	private List<VMPoint> VMPoints;

	/// <summary>
	/// A property is primary when no rule copies a value into it, meaning it is a source rather
	/// than a secondary copy.
	/// </summary>
	public bool IsPrimary(SharedProperty Prop){
		foreach(FlowRule F in Rules){
			if(F.Target == Prop){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Walks the rules backwards one hop at a time, taking the first rule whose Target matches,
	/// until nothing feeds the current variable. Example: with rules A-&gt;B and B-&gt;C,
	/// GetOrigin(C) steps to B, then to A, then stops and returns A. The rules must not form a
	/// cycle, or the loop never ends.
	/// </summary>
	public SharedVariable GetOrigin(SharedVariable A){
		SharedVariable Up = A;
		while(true){
			SharedVariable Next = null;
			foreach(FlowRule F in Rules){
				if(F.Target == Up){
					Next = F.Property;
					break;
				}
			}
			if(Next == null){
				break;
			}
			Up = Next;
		}
		return Up;
	}

	public void Apply(){

	}

	/// <summary>
	/// For each SharedVariable on an object with a forward "Monitors" relation, this creates a
	/// secondary copy on the monitored object, adds a permanent rule feeding it, and registers the
	/// copy. It does this only when one of that object's flow relationships names the variable and
	/// the object has no variable of that name yet.
	/// </summary>
	public void ApplyMonitoring(){
		IS = InteractionSystem.ISys;
		FlowRels = new Dictionary<string, RelDetail>();
		foreach(RelDetail D in DataCore.GetCore().GetComponent<RelationshipDetails>().Relationships){
			if(D.FlowVariables != null){
				FlowRels[D.Name] = D;
			}
		}
		// Count is read on every pass, so copies added during the loop are visited as well and can
		// be carried further along Monitors links.
		for(int i=0; i<IS.Properties.Count; i++){
			SharedVariable SV = null;
			try{
				// The explicit cast throws for properties that are not SharedVariable, so those
				// properties are skipped.
				SV = (SharedVariable)IS.Properties[i];
			}catch{
				continue;
			}
			RelatedTo[] Rels = IS.Properties[i].gameObject.GetComponents<RelatedTo>();
			foreach(RelatedTo R in Rels){
				if(R.Relationship != "Monitors"){
					continue;
				}
				if(R.Forwards){
					bool Found = false;
					RelatedTo[] RelRels = R.Target.GetComponents<RelatedTo>();
					foreach(RelatedTo RR in RelRels){
						// Only an exact name match counts here. The "*" wildcard that FlowMap
						// accepts is not checked.
						if(FlowRels.ContainsKey(RR.Relationship)){
							foreach(string s in FlowRels[RR.Relationship].FlowVariables){
								if(s == SV.Name){
									Found = true;
									break;
								}
							}
							if(Found)
								break;
						}
					}
					// Found is reused: if the target already has a variable with this name, Found
					// is cleared so no duplicate is made.
					if(Found){
						//check that it doesn't exist already
						SharedVariable[] Vars = R.Target.GetComponents<SharedVariable>();
						foreach(SharedVariable S in Vars){
							if(S.Name == SV.Name){
								Found = false;
								break;
							}
						}
					}
					//if not create the variable
					if(Found){
						SharedVariable Dest = R.Target.AddComponent<SharedVariable>();
						Dest.Maximum = SV.Maximum;
						Dest.Minimum = SV.Minimum;
						Dest.Format = SV.Format;
						Dest.Value = SV.Value;
						Dest.Name = SV.Name;
						Dest.Secondary = true;

						if(Dest != null){
							IS.Properties.Add(Dest);
						}
						//add rule
						Rules.Add(new FlowRule(SV,Dest));
						ChangesApplied = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds a transient copy rule that lasts until the next Reset. Both arguments must be
	/// SharedVariable, or the cast throws.
	/// </summary>
	public void Flow(SharedProperty Origin, SharedProperty Destination){
		FlowRule NR = new FlowRule((SharedVariable)Origin,(SharedVariable)Destination);
		NR.Transient = true;
		Rules.Add(NR);
	}

	public void Reset(){
		// The loop runs backwards so that RemoveAt does not shift unvisited rules into indexes
		// that were already checked.
		for(int i=Rules.Count-1; i>=0; i--){
			if(Rules[i].Transient){
				Rules.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Pushes P down its forward flow relations, creating copies through ApplyFlow wherever the
	/// relationship's flow list names P or "*". A target whose NonReturnPoint lists that
	/// relationship is skipped. In Rate mode with more than one eligible branch, each branch
	/// becomes a VMPoint and nothing is copied. Example: P with two forward relations to X and Y
	/// that both list P's name gives FlowMapped = 2, so (P,X) and (P,Y) are queued.
	/// </summary>
	private void FlowMap(SharedProperty P){
		bool AnyMapped = false;
		//Get the relations of this object
		RelatedTo[] Rels = P.gameObject.GetComponents<RelatedTo>();
		if(!VarModes.ContainsKey(P.Name)){
			VarModes.Add(P.Name, FlowMode.Averaged);
		}
		if(VarModes[P.Name] == FlowMode.Rate){
			//Count the number of flows downward
			int FlowMapped = 0;
			foreach(RelatedTo R in Rels){
				if(R.Forwards && FlowRels.ContainsKey(R.Relationship)){
					RelDetail RD = FlowRels[R.Relationship];
					SharedProperty[] Props = R.Target.GetComponents<SharedProperty>();
					bool Found = false;
					// A NonReturnPoint on the target that lists this relationship blocks flow
					// through it.
					NonReturnPoint NRP = R.Target.GetComponent<NonReturnPoint>();
					if(NRP != null){
						for(int x=0; x<NRP.Relationships.Length; x++){
							if(NRP.Relationships[x] == R.Relationship){
								Found = true;
								break;
							}
						}
					}
					if(Found){
						continue;
					}
					// The counting step matches exact names only, while the applying loop below
					// also accepts "*".
					for(int x=0; x<RD.FlowVariables.Length; x++){
						if(RD.FlowVariables[x] == P.Name){
							FlowMapped ++;
						}
					}
				}
			}
			if(FlowMapped > 1){
				foreach(RelatedTo R in Rels){
					if(R.Forwards && FlowRels.ContainsKey(R.Relationship)){
						RelDetail RD = FlowRels[R.Relationship];
						for(int x=0; x<RD.FlowVariables.Length; x++){
							if(RD.FlowVariables[x] == P.Name){
								bool Found = false;
								NonReturnPoint NRP = R.Target.GetComponent<NonReturnPoint>();
								if(NRP != null){
									for(int c=0; c<NRP.Relationships.Length; c++){
										if(NRP.Relationships[c] == R.Relationship){
											Found = true;
											break;
										}
									}
								}
								if(Found){
									continue;
								}
								VMPoints.Add(new VMPoint(P, R.Target));
							}
						}
					}
				}
				return;
			}
		}
		//Now go through the relations and apply those that are Allowable for flow
		foreach(RelatedTo R in Rels){
			if(R.Forwards && FlowRels.ContainsKey(R.Relationship)){
				RelDetail RD = FlowRels[R.Relationship];
				for(int x=0; x<RD.FlowVariables.Length; x++){
					if(RD.FlowVariables[x] == "*" || RD.FlowVariables[x] == P.Name){
						bool Found = false;
						NonReturnPoint NRP = R.Target.GetComponent<NonReturnPoint>();
						if(NRP != null){
							for(int c=0; c<NRP.Relationships.Length; c++){
								if(NRP.Relationships[c] == R.Relationship){
									Found = true;
									break;
								}
							}
						}
						if(Found){
							continue;
						}
						ApplyFlow(P, R.Target);
						AnyMapped = true;
					}
				}
			}
		}
	}

	//Go up the chain performing combined flows.
	private void FlowUp(SharedProperty P){
		bool AnyMapped = false;
		//Get the relations of this object
		RelatedTo[] Rels = P.gameObject.GetComponents<RelatedTo>();
		if(VarModes[P.Name] == FlowMode.Rate){
			//Count the number of flows upward
			int FlowMapped = 0;
			foreach(RelatedTo R in Rels){
				if(!R.Forwards && FlowRels.ContainsKey(R.Relationship)){
					RelDetail RD = FlowRels[R.Relationship];
					SharedProperty[] Props = R.Target.GetComponents<SharedProperty>();
					bool Found = false;
					NonReturnPoint NRP = R.Target.GetComponent<NonReturnPoint>();
					if(NRP != null){
						for(int x=0; x<NRP.Relationships.Length; x++){
							if(NRP.Relationships[x] == R.Relationship){
								Found = true;
								break;
							}
						}
					}
					if(Found){
						continue;
					}
					for(int x=0; x<RD.FlowVariables.Length; x++){
						if(RD.FlowVariables[x] == P.Name){
							FlowMapped ++;
						}
					}
				}
			}
			if(FlowMapped > 1){
				foreach(RelatedTo R in Rels){
					if(!R.Forwards && FlowRels.ContainsKey(R.Relationship)){
						RelDetail RD = FlowRels[R.Relationship];
						for(int x=0; x<RD.FlowVariables.Length; x++){
							if(RD.FlowVariables[x] == P.Name){
							}
						}
					}
				}
				return;
			}
		}
		//Now go through the relations and apply those that are Allowable for flow
		foreach(RelatedTo R in Rels){
			if(!R.Forwards && FlowRels.ContainsKey(R.Relationship)){
				RelDetail RD = FlowRels[R.Relationship];
				for(int x=0; x<RD.FlowVariables.Length; x++){
					if(RD.FlowVariables[x] == P.Name){
						bool Found = false;
						NonReturnPoint NRP = R.Target.GetComponent<NonReturnPoint>();
						if(NRP != null){
							for(int c=0; c<NRP.Relationships.Length; c++){
								if(NRP.Relationships[c] == R.Relationship){
									Found = true;
									break;
								}
							}
						}
						if(Found){
							continue;
						}
						ApplyFlow(P, R.Target);
						AnyMapped = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when the target already holds a property with this name, which keeps repeated
	/// mapping from adding duplicates. Otherwise it adds a secondary copy with the same limits,
	/// format and value, registers it, and adds a permanent rule. Flowing must be a SharedVariable,
	/// or the cast throws.
	/// </summary>
	private void ApplyFlow(SharedProperty Flowing, GameObject Target){
		//Check if the variable already exists
		SharedProperty[] Props = Target.GetComponents<SharedProperty>();
		foreach(SharedProperty P in Props){
			if(P.Name == Flowing.Name){
				return;
			}
		}
		//Otherwise we have a new branch. Add the new variable
		SharedVariable NewSV;
		SharedVariable SV = (SharedVariable)Flowing;
		NewSV = Target.AddComponent<SharedVariable>();
		NewSV.Maximum = SV.Maximum;
		NewSV.Minimum = SV.Minimum;
		NewSV.Format = SV.Format;
		NewSV.Value = SV.Value;
		NewSV.Name = SV.Name;
		NewSV.Secondary = true;

		if(NewSV != null){
			IS.Properties.Add(NewSV);
		}

		Rules.Add(new FlowRule(SV,NewSV));
		ChangesApplied = true;
	}

	//Go up and check whether a Virtual Meter is suitable.
	private bool ValidVMPoint(VMPoint P){
			//Check if the property is already present. There can only be a virtual counter at a convergent point, never at a start point.
			RelatedTo[] Rels = P.Ob.GetComponents<RelatedTo>();
			SharedProperty[] Props = P.Ob.GetComponents<SharedProperty>();
			foreach(SharedProperty F in Props){
				if(F.Name == P.Prop.Name){
					return false;
				}
			}
			//Find one upwards that is flowed with the same name
			GameObject Go = null;
			// The break leaves only the inner loop, so when several backward relations qualify,
			// the last one decides Go.
			foreach(RelatedTo R in Rels){
				if(!R.Forwards && FlowRels.ContainsKey(R.Relationship)){
					RelDetail RD = FlowRels[R.Relationship];
					for(int x=0; x<RD.FlowVariables.Length; x++){
						if(RD.FlowVariables[x] == P.Prop.Name){
							Go = R.Target;
							break;
						}
					}
				}
			}
			if(Go == null){
				return false;
			}
			List<GameObject> Branches = new List<GameObject>();
			Rels = Go.GetComponents<RelatedTo>();
			foreach(RelatedTo R in Rels){
				if(R.Forwards && FlowRels.ContainsKey(R.Relationship)){
					RelDetail RD = FlowRels[R.Relationship];
					for(int x=0; x<RD.FlowVariables.Length; x++){
						if(RD.FlowVariables[x] == P.Prop.Name){
							if(R.Target == P.Ob){
								continue;
							}
							Branches.Add(R.Target);
						}
					}
				}
			}
			List<SharedProperty> Contributors = new List<SharedProperty>();
			//Go down one route. If we hit the top of the graph then return false
			//Go back a route exploring the other paths. If they all hit the bottom then convert the smallest (shortest route). Keep going up
			GameObject Curr = Branches[0];
			while(Curr != null){
				SharedProperty[] Vars = Curr.GetComponents<SharedProperty>();
				for(int i=0; i<Vars.Length; i++){
					if(Vars[i].Name == P.Prop.Name){
						Contributors.Add(Vars[i]);
						Curr = null;
						break;
					}
				}
				if(Curr == null){
					Branches.RemoveAt(0);
					if(Branches.Count > 0){
						Curr = Branches[0];
					}
				}else{
					//Find structural variables
					bool Found = false;
					Rels = Curr.GetComponents<RelatedTo>();
					foreach(RelatedTo R in Rels){
						if(R.Forwards && FlowRels.ContainsKey(R.Relationship)){
							RelDetail RD = FlowRels[R.Relationship];
							for(int x=0; x<RD.FlowVariables.Length; x++){
								if(RD.FlowVariables[x] == P.Prop.Name){
									if(R.Target == P.Ob){
										continue;
									}
									Branches.Add(R.Target);
									Found = true;
								}
							}
						}
					}
					// A branch that lacks the property and flows nowhere further rejects the whole
					// candidate, and nothing is tagged or created.
					if(!Found){
						return false;
					}
					Branches.RemoveAt(0);
					Curr = null;
					if(Branches.Count > 0){
						Curr = Branches[0];
					}
				}
			}
			//If we're here then we should have found a suitable variable to serve as a Virtual Meter
			Tagged CT = P.Ob.GetComponent<Tagged>();
			if(CT == null){
				CT = P.Ob.AddComponent<Tagged>();
			}
			// The tags array grows by copying, so existing tags are kept and "Virtual Meter"
			// appears at most once.
			if(CT.Tags == null){
				CT.Tags = new string[1];
				CT.Tags[0] = "Virtual Meter";
			}else{
				bool Has = false;
				foreach(string s in CT.Tags){
					if(s == "Virtual Meter"){
						Has = true;
						break;
					}
				}
				if(!Has){
					string[] newList = new string[CT.Tags.Length+1];
					for(int i=0; i<CT.Tags.Length; i++){
						newList[i]=CT.Tags[i];
					}
					newList[CT.Tags.Length] = "Virtual Meter";
					CT.Tags = newList;
				}
			}
			ChangesApplied = true;
			//Check if the virtual property already exists. If not create it.
			bool Exists = false;
			Props = P.Ob.GetComponents<SharedProperty>();
			foreach(SharedProperty SP in Props){
				if(SP.Name == P.Prop.Name) {
					Exists = true;
					break;
				}
			}
			if(!Exists){
				SharedVariable Dest = P.Ob.AddComponent<SharedVariable>();

				SharedVariable SV = (SharedVariable)P.Prop;
				Dest.Maximum = SV.Maximum;
				Dest.Minimum = SV.Minimum;
				Dest.Format = SV.Format;
				Dest.Value = SV.Value;
				Dest.Name = SV.Name;
				Dest.Secondary = true;

				if(Dest != null){
					IS.Properties.Add(Dest);
				}

				VirtualMeterRule VMR = new VirtualMeterRule();
				VMR.Target = Dest;
				// The comparison is the original flowing property, so the meter shows the part of
				// its value that the other branches do not account for.
				VMR.Comparison = (SharedVariable)P.Prop;
				VMR.Contributors = new SharedVariable[Contributors.Count];
				for(int i=0; i<Contributors.Count; i++){
					VMR.Contributors[i] = (SharedVariable)Contributors[i];
				}
				VMRules.Add(VMR);
			}
			return true;
	}

	/// <summary>
	/// Repeats passes until a pass accepts no candidate. Each pass checks only the candidates added
	/// since the previous pass. After an accepting pass, FlowMap runs on every property registered
	/// since this call began, and those calls can queue further candidates.
	/// </summary>
	private void ProcessVMPoints(){
		int Max = IS.Properties.Count;
		int Done = 0;

		Debug.LogWarning("Processing "+VMPoints.Count+" Possible VM Points...");

		bool ChangeMade = true;
		while(ChangeMade){
			ChangeMade = false;
			for(int i=Done; i<VMPoints.Count; i++){
				if(ValidVMPoint(VMPoints[i])){
					ChangeMade = true;
				}
			}
			Done = VMPoints.Count;
			//Then map the new values
			if(ChangeMade){
				for(int c=Max; c<IS.Properties.Count; c++){
					FlowMap(IS.Properties[c]);
				}
			}
		}
	}

	void Start () {
		// Restart the countdown so the first rule pass happens on the second frame.
		cycler = 2;
	}

	/// <summary>
	/// First copies each flow rule's source value to its target in list order, then recomputes
	/// every virtual meter.
	/// </summary>
	void Update () {
		if(cycler > 0){
			cycler--;
		}
		if(cycler == 0){
			foreach(FlowRule F in Rules){
				F.Target.Set(F.Property.Value,true);
			}
			//Sort the Virtual Meters
			foreach(VirtualMeterRule F in VMRules){
				bool Invalid = false;
				float Result = 0f;
				foreach(SharedVariable S in F.Contributors){
					// An empty value or "^" marks a contributor as unknown, and one unknown
					// contributor makes the whole meter "^".
					if(S.Value == string.Empty || S.Value == "^"){
						Invalid = true;
						break;
					}
					try{
						Result += float.Parse(S.Value);
					}catch{
						Invalid = true;
						break;
					}
				}
				if(Invalid){
					F.Target.Set("^",true);
				}else{
					//Remove from comparison value
					float Comparison;
					// A comparison value that cannot be parsed also gives "^". The continue skips
					// only this meter.
					if(!float.TryParse(F.Comparison.Value, out Comparison)){ F.Target.Set("^",true); continue; }
					// Example: a comparison of "10" with contributors "3" and "4" gives 3.
					// Contributors summing to 12 would give -2, which is clamped to 0.
					Comparison -= Result;
					if(Comparison < 0){
						Comparison = 0;
					}
					F.Target.Set(Comparison.ToString(),true);
				}
			}
			cycler = 2;
		}
	}
}
