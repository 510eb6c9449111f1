using UnityEngine;

// An add-on pull-down of MapUI: the behaviour named BehaviourName on TargetObject
// (DataCore if none) draws the panel through AdditionalMenuFunction.
[System.Serializable]
public class AdditionalFunction
{
	public string Name;
	public Texture2D Icon;
	public GameObject TargetObject;
	public string BehaviourName;
	public AdditionalMenuFunction Func;
}
