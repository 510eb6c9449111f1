using UnityEngine;

/// <summary>
/// Puts a 'menu' up for the player to select a pipe.
/// </summary>
public class ShowLayersInteraction : Interaction {
	
	public GameObject[] Layers; // The pipes
	
	public override void Interact(Interactor I){
		ChoosePipe C = Camera.main.GetComponent<ChoosePipe>();
		C.Pipes = Layers;
		C.enabled = true;
		C.Begin();
		Running = false;
	}
}
