/*
 * Enables or disables one behaviour by testing a late-bound property's string value against
 * EnableValues. Equal and notequal test list membership after cutting off any decimal part, while
 * the ordered comparisons enable when the value passes any single entry. Start evaluates once if
 * the binding is OK and otherwise disables the behaviour; Invert reverses the outcome.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
//Only enables or disables a behaviour
public class BehaviourEnabledResponse : MonoBehaviour, ISharedPropertyUser {
	public string Property;

	public enum ComparisonType {equal, notequal, greater, less, geq, leq}
	public ComparisonType Compare = ComparisonType.equal;

	public List<string> EnableValues = new List<string>();

	public MonoBehaviour ToEnable;

	public bool Invert;

	private LatePropertyBinding Prop;

	void Start () {
		Prop = InteractionSystem.DependLate(gameObject, this, Property);
		if(Prop.OK){
			PropertyUpdated();
		}else{
			ToEnable.enabled=false;
		}
	}

	public void PropertyUpdated(){
		bool Enable = false;
		string Val = Prop.Prop.Value;
		// The marker "^" disables unless EnableValues lists it, and this return skips Invert.
		if(Val == "^" && !EnableValues.Contains("^")){
			ToEnable.enabled = false;
			return;
		}
		int tmp = Val.IndexOf('.');
		// For equality tests "3.7" becomes "3", so it matches an entry "3" but not "3.7".
		if(tmp != -1 && (Compare == ComparisonType.equal || Compare == ComparisonType.notequal)){
			Val = Val.Substring(0,tmp);
		}
		//Testing "Value" against "EnableValues"
		float fTVal = 0;
		switch(Compare){
			case ComparisonType.equal:
				if(EnableValues.Contains(Val)){
					Enable = true;
				}
				break;
			case ComparisonType.notequal:
				if(!EnableValues.Contains(Val)){
					Enable = true;
				}
				break;
			case ComparisonType.greater:
				fTVal = float.Parse(Val);
				// Enables when the value exceeds at least one entry, skipping entries that fail to
				// parse; 5 against {"10","2"} enables because of 2.
				foreach(string s in EnableValues){
					try{
						if(fTVal > float.Parse(s)){
							Enable = true;
							break;
						}
					}catch{

					}
				}
				break;
			case ComparisonType.geq:
				fTVal = float.Parse(Val);
				foreach(string s in EnableValues){
					try{
						if(fTVal >= float.Parse(s)){
							Enable = true;
							break;
						}
					}catch{
						
					}
				}
				break;
			case ComparisonType.less:
				fTVal = float.Parse(Val);
				foreach(string s in EnableValues){
					try{
						if(fTVal < float.Parse(s)){
							Enable = true;
							break;
						}
					}catch{
						
					}
				}
				break;
			case ComparisonType.leq:
				fTVal = float.Parse(Val);
				foreach(string s in EnableValues){
					try{
						if(fTVal <= float.Parse(s)){
							Enable = true;
							break;
						}
					}catch{
						
					}
				}
				break;
		}
		if(Invert){
			Enable = !Enable;
		}
		if(Enable){
			ToEnable.enabled = true;
		}else{
			ToEnable.enabled=false;
		}
	}
}
