using UnityEngine;

public class StretchEditInteraction : Interaction 
{
    public override void Interact(Interactor I)
    {
      StretchEditor.Instance.SetStretchTarget(this.gameObject);
    }


    // Use this for initialization
    void Start () {
        Name ="Edit Stretch";
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
