/*
 * Shows Label followed by Text on a TextMesh, rewriting it each frame when the two differ, and
 * shows or hides the TextMesh's object together with this component.
 */
using UnityEngine;

public class TextUpdateResponse : MonoBehaviour {

	public TextMesh TM;

	public string Text;

	public string Label;

	// Use this for initialization
	void Start () {
		TM.text = Label + Text;
	}

    private void OnEnable()
    {
        if (TM != null)
        {
            TM.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        TM.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update () {
		if (Text != TM.text)
        {

			TM.text = Label + Text;
		}
	}
}
