using UnityEngine;

// A LinkEditor tube through any number of world points instead of First/Mid/Last; points can be added,
// removed or moved at run time, then Rebuild() regenerates the mesh.
public class LinkEditorAdjustable : LinkEditor
{
	public GameObject[] WorldPoints = new GameObject[0];

	protected override void GeneratePath()
	{
		if (WorldPoints == null)
			return;
		foreach (GameObject G in WorldPoints)
		{
			if (G != null)
				Path.Add(new PathPoint(G.transform.position, G.transform.rotation, G.transform.localScale));
		}
		//Points are plain markers, so the tube faces along the path
		if (Path.Count > 1)
			CalculateRotations();
		SmoothPath();
	}
}
