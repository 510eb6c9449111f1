/*
 * Shows on a TextMesh whichever source the watched Property currently selects. Each ChangingReason
 * maps a watched value to a shared property name, or to a quoted literal that is shown as text.
 * Connect is retried from Update until InteractionSystem.Depend returns the watched property, and
 * PropertyUpdated then rebinds and refreshes the text.
 */
using UnityEngine;
using System;

public class ChangingIndicator : MonoBehaviour,ISharedPropertyUser {
	[Serializable]
	public class ChangingReason{
		public string Value;
		public string Variable;
	}
	public string Property;
	public TextMesh Value;
	public ChangingReason[] Changes;
	private string LastActiveProperty = string.Empty;
	private string ConstantValue = string.Empty;
	private SharedVariable Var;
	private SharedProperty Prop;
	private SharedProperty Monitoring;
	// Use this for initialization
	void Start () {
		Connect ();
	}
	// Update is called once per frame
	void Update () {
		if (Monitoring == null) {
			Connect();
			if (Prop == null) return;
		}
		
	}
	void Connect(){
		Monitoring = InteractionSystem.Depend(gameObject,this,Property);
		if (Monitoring != null) PropertyUpdated();
	}
	void PropConnect(string PropName){
		// Unsubscribing both this and the gameObject from the old property stops its updates
		// before rebinding.
		ConstantValue = string.Empty;
		if (Prop != null) {
			Prop.Unsubscribe(this);
			Prop.Unsubscribe(gameObject);
			Prop = null;
			Var = null;
		}
		if (PropName [0] == '"') {
			// A leading double quote marks a literal: "\"Off\"" displays Off, and no property is
			// subscribed.
			ConstantValue = PropName.Replace("\"",string.Empty);
			LastActiveProperty = PropName;
			return;
		}
		Prop = InteractionSystem.Depend (gameObject, this, PropName);
		try {
			Var = (SharedVariable)Prop;
		} catch {
			
		}
		LastActiveProperty = PropName;
	}
	public void PropertyUpdated(){
		// The first matching reason wins, and rebinding happens only when its Variable differs
		// from the one already active.
		foreach (ChangingReason Reason in Changes) {
			if (Monitoring.Value == Reason.Value){
				if (LastActiveProperty != Reason.Variable){
					LastActiveProperty = Reason.Variable;
					PropConnect (Reason.Variable);
				}
				break;
			}
		}

		if (Value != null) {
			if (Var != null) {
				Value.text = Var.AsString();
			}else if (Prop != null){
				Value.text =Prop.Value;
			}else{
				Value.text = ConstantValue;
			}
		}
	}
}
