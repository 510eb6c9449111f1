using UnityEngine;

public class AnimationAudio : MonoBehaviour {

	
	//Play audio on an emissive GameObject, cancel any clip already playing on that gameobject.
	private void PlaySound(AudioClip S) {
		AudioSource A = GetComponent<AudioSource>();	//Get the audio source from this gameobject;
		
		if (A == null) {				//None there..
			A = gameObject.AddComponent<AudioSource>(); //Add one
		}
		
		A.clip = S;				//Set the clip ...
		A.Play();				//And play it!
	}
	
	private void SetProperty(string Name) {
		string[] Bits = Name.Split('|');		//This string is formatted <Channel>|<Name> where 'Name' follows the property->name->EntityHierarchy data, such as something|LEDColor::ComponentManifestCurrentColor::SolidState::Electric
		InteractionSystem.SetValue(Bits[0], Bits[1]);	//Set it, return nothing...
		
	}
}
