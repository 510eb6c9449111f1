using UnityEngine;

public class TrackTarget : MonoBehaviour
{
	public string Name = string.Empty;
	public Color Colour = Color.red;
	// Use this for initialization
	void Start()
	{
		GetComponent<Renderer>().material.SetColor("_TintColor", Colour);
	}

	// Update is called once per frame
	void Update()
	{

	}
}
