using UnityEngine;

/// <summary>
/// Displays a menu in the corner of the screen offering a choice of pipes.
/// </summary>
public class ChoosePipe : MonoBehaviour, EscapableAction {
	
	public GameObject[] Pipes; // The chosen pipes being displayed
	private GameObject SelectedPipe;
	// Use this for initialization
	public void Begin () {
		SelectedPipe = Pipes[0];
		Activate(SelectedPipe, true);
		Escapable.AddEscapable(this, true); // Allows escape to remove the pipe
	}
	
	public void End(){
		Activate(SelectedPipe, false);
		this.enabled = false;
	}
	
	private void Activate(GameObject G, bool Mode){
		G.active = Mode;
		for(int i = 0; i < G.transform.childCount; i++){
			Activate(G.transform.GetChild(i).gameObject, Mode);
		}
	}
	
	void OnGUI () {
		if(Pipes!=null&&Pipes.Length>0){
			float Y = Screen.height-10-(Pipes.Length*25);
			for(int i = 0; i < Pipes.Length; i++){
				if(GUI.Button(new Rect(Screen.width-200, Y, 190,20), Pipes[i].name) && Pipes[i] != SelectedPipe){ // If a button is pressed
					Activate(SelectedPipe, false);
					SelectedPipe = Pipes[i];
					Activate(SelectedPipe, true);
				}
				Y+=25f;
			}
		}
	}

	// call interfaces on escape
	public void Escaped(){
		End();
		Escapable.RemoveEscapable(this);
	}
}
