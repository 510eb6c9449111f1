using UnityEngine;
using System.Collections.Generic;

//fades the pointer children of a layout centrepiece by the angle they are seen at:
//the ones facing the camera are solid, the ones turned away fade out
public class AngleAlpha : MonoBehaviour
{
	public float MinAlpha = 0.1f;

	private List<Renderer> Children = new List<Renderer>();

	void Start()
	{
		Reload();
	}

	//re-reads the children after the layout changed
	public void Reload()
	{
		Children.Clear();
		foreach (Renderer R in GetComponentsInChildren<Renderer>())
		{
			if (R.gameObject != gameObject)
				Children.Add(R);
		}
	}

	void Update()
	{
		if (Camera.main == null)
			return;
		Vector3 ToCam = Camera.main.transform.position - transform.position;
		ToCam.y = 0;
		if (ToCam.sqrMagnitude == 0)
			return;
		foreach (Renderer R in Children)
		{
			if (R == null)
				continue;
			Vector3 Out = R.transform.position - transform.position;
			Out.y = 0;
			float A = Out.sqrMagnitude == 0 ? 1 : (Vector3.Dot(Out.normalized, ToCam.normalized) + 1) / 2;
			Color C = R.material.color;
			C.a = Mathf.Lerp(MinAlpha, 1, A);
			R.material.color = C;
		}
	}
}
