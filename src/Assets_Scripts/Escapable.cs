using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This is a singleton stack: Escape only ever calls the most recently added action. When the stack
/// is empty, OnLastEscape decides between doing nothing, loading SceneName or quitting.
/// </summary>
public class Escapable : MonoBehaviour {

	
	private class Escaper {
		public EscapableAction Action;
		public string Key;
	}
	
	
	public static Escapable Esc;	
	
	
	public enum EscapeOptions {
		none,
		gotoscene,
		exitapplication
	};
	
	/// <summary>
	/// What to do when we can't escape anymore
	/// </summary>
	public EscapeOptions OnLastEscape;
	
	
	
	/// <summary>
	/// Store of things that want to be escaped first
	/// </summary>
	List<Escaper> Actions = new List<Escaper>();
	
	
	
	/// <summary>
	/// Name of the scene to load
	/// </summary>
	public string SceneName = string.Empty;
	
	/// <summary>
	/// Time of the last escape press, for key bounce detection
	/// </summary>
	float LastEscape = -1;
	
	public Texture2D EscButtonTexture;
	
	
	//Establish the singleton..
	void Start() {
		// Every static member goes through Esc, so none of them may run before this Start has set
		// it.
		Esc = this;
	}
	
	//A list of UI Layers. GameObjects that block others from being used. The latest is on top
	static List<GameObject> UILayers = new List<GameObject>();
	
	
	/// <summary>
	/// Returns True if the passed in GameObject is on the top of the blockers stack. False otherwise
	/// </summary>
	/// <returns></returns>
	private static bool IsActiveUILayer(GameObject G) {
		
		// This throws on an empty list, so at least one layer must be registered before it is
		// called.
		if (G == UILayers[UILayers.Count - 1]) {
			return true;
		}
		
		return false;
	}
	
	private static void AddUILayer(GameObject G) {
		UILayers.Add(G);
	}
	
	private static void RemoveUILayer(GameObject G) {
		UILayers.Remove(G);
	}
	
	
	/// <summary>
	/// Adds an escapable to the Escapable queue, it will get asked to shut itself if escape is pressed or if 
	/// it's called to be removed eg. by a forceclose command from in game. 
	/// </summary>
	/// <param name='Act'>
	/// Action to be executed
	/// </param>
	/// <param name='Key'>
	/// Key stored with this Action.
	/// </param> 
	public static void AddEscapable(EscapableAction Act, string Key) {
		Escaper E = new Escaper();
		E.Action = Act;
		E.Key = Key;
		Esc.Actions.Add(E);
	}
	
	/// <summary>
	/// An entry already holding Act is either asked to escape or dropped. A throwing Escaped also
	/// drops it. The new entry is then appended, making Act the top of the stack.
	/// </summary>
	public static void AddEscapable(EscapableAction Act, bool KillExisting = true) {
		for (int I = 0 ; I < Esc.Actions.Count; I++) {
			if (Esc.Actions[I].Action == Act) {
				try {
					if (KillExisting) {
						Esc.Actions[I].Action.Escaped();
					} else {
						Esc.Actions.RemoveAt(I);
					}
				} catch {
					Esc.Actions.RemoveAt(I);
				}
			}
		}
		
		
		
		Escaper E = new Escaper();
		E.Action = Act;
		E.Key = string.Empty;
		Esc.Actions.Add(E);
	}
	
	
	/// <summary>
	/// Does the Escapable queue contain a certain EscapableAction?
	/// </summary>
	/// <returns>
	/// True if the queue contains this Action
	/// </returns>
	/// <param name='Act'>
	/// The Action to search for, contained key is ignored.
	/// </param>
	public static bool Contains(EscapableAction Act) {
		for (int I = 0; I < Esc.Actions.Count; I++) {
			if (Esc.Actions[I].Action == Act) {
				return true;
			}
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Does the Escapable queue contain a certain EscapableAction with a certain key?
	/// </summary>
	/// <returns>
	/// True if the queue contains this Action
	/// </returns>
	/// <param name='Act'>
	/// The Action to search for.
	/// </param>
	/// <param name='Key'>
	/// The key to search for.
	/// </param>
	public static bool Contains(EscapableAction Act, string Key) {
		for (int I = 0; I < Esc.Actions.Count; I++) {
			if (Esc.Actions[I].Action == Act && Esc.Actions[I].Key == Key) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Removes the corresponding Action from the Escapable queue, without returning from it.
	/// </summary>
	/// <param name='Act'>
	/// The Action to remove.
	/// </param>
	public static void RemoveEscapable(EscapableAction Act) {
		for (int I = 0; I < Esc.Actions.Count; I++) {
			if (Esc.Actions[I].Action == Act) {
				Esc.Actions.RemoveAt(I);
				// Stepping back rechecks slot I, which now holds the element that shifted down, so
				// every duplicate is removed.
				I--;
			}
		}
	}
	
	
	/// <summary>
	/// Removes the corresponding Action from the Escapable queue, where the Action has a specific key.
	/// </summary>
	/// <param name='Act'>
	/// The Action to remove.
	/// </param>
	/// <param name='Key'>
	/// The key to search for.
	/// </param>
	public static void RemoveEscapable(EscapableAction Act, string Key) {
		for (int I = 0; I < Esc.Actions.Count; I++) {
			if (Esc.Actions[I].Action == Act && Esc.Actions[I].Key == Key) {
				Esc.Actions.RemoveAt(I);
				// Only the first entry matching both Act and Key is removed.
				return;
			}
		}
	}
	
	
	
	/// <summary>
	/// Checks for escape sequence input, escapes from things
	/// </summary>
	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Presses within 0.1 s of the last accepted one are ignored as key bounce.
			if (Time.time - LastEscape > 0.1f) {
				Escape();
				LastEscape = Time.time;
			}
		}
		
	}
	
	
	//The key that caused the thing. Just in case things are erratic.
	public static string EscapeKey = string.Empty;
	
	/// <summary>
	/// Called to invoke the most recent EscapableAction to cancel itself. 
	/// </summary>
	public static void Escape() {
		if (Esc.Actions.Count > 0) {
			int I = Esc.Actions.Count - 1;
			EscapableAction A = Esc.Actions[I].Action;
			
			try {
				// EscapeKey is set before Escaped runs so the action can tell which keyed entry
				// triggered it.
				EscapeKey = Esc.Actions[I].Key;
				A.Escaped();
			} catch {
				// An action that throws is reported and dropped so it cannot block every later
				// escape.
				if (A != null) {
					AlarmManager.AddAlert("Unable To Remove " + A.ToString() + " From Escapable Queue");
					Esc.Actions.RemoveAt(I);
				}
			}
			
			// If the action is still listed under the same key afterwards, its entry is forced out
			// so the next press reaches the one below.
			if (Contains(A, EscapeKey)) {
				AlarmManager.AddAlert("Escape Routine Did Not Complete On " + A.ToString());
				Esc.Actions.RemoveAt(I);
			}
		} else {		//Top Level Action
			if (Esc.OnLastEscape == EscapeOptions.exitapplication) {
				Application.Quit();
			}
			
			if (Esc.OnLastEscape == EscapeOptions.gotoscene) {
				Application.LoadLevel(Esc.SceneName);
			}
			
		}
	}
	
	void OnGUI() {
		// The button appears only while there is something to escape.
		if (EscButtonTexture != null && Esc.Actions.Count > 0) {
		GUIStyle ButtonStyle = new GUIStyle();
		ButtonStyle.normal.background = EscButtonTexture;
		// The button is bottom-right, with x shifted by width divided by the aspect ratio. For
		// example, at 1920x1080 a 64px texture sits at 1920 - 36 = 1884.
		if (GUI.Button(new Rect(Screen.width - EscButtonTexture.width/((float)Screen.width/Screen.height), Screen.height - EscButtonTexture.height, EscButtonTexture.width, EscButtonTexture.height), string.Empty, ButtonStyle)) {
			Escape();
		}
		}
	}
}
