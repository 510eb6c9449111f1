/*
 * Makes an object focus the view on itself when interacted with. It runs a perspective script
 * aimed at the object's name, then tells the DynamicLayoutManager to focus on the object's
 * Identity if it has one.
 */
using UnityEngine;





 public class FocusOnDynamic : Interaction {
 

  public FocusOnDynamic() { } 


  //Allow interactions to be overridden

  public override void Interact(Interactor I) {
	//DyLayout focus
	string S = "<script><scriptperspective target=\"*" + this.gameObject.name;
	S += "\" angle=\"auto\"/>"; // could be explicit
	S += "<block/></script>";

	Debug.Log("Running " + S);

	var Return = ScriptSystem2.Run(this.gameObject, S, string.Empty);  
	
	DynamicLayoutManager DLM = DataCore.GetCore().GetComponent<DynamicLayoutManager>();
	
	Debug.Log("Dynamic Layout Focus On");

	var id = this.gameObject.GetComponent<Identity>();

	if(id != null){
		DLM.FocusOn(id.ARDIID, string.Empty);
	}

    Running = false;

  }
  

  public override bool isReady() // Always ready
  {
  	return true;
  }
}
