/*
 * Shows the site grid by configuring the GridCreator on the child named "Grid" under the main
 * camera's grandparent. The corner and axis points are parsed from strings, shifted by the
 * environment offsets and, when the environment is not Y-up, flipped against its height. A
 * GridLocation added to the data core reports positions in grid units, and the grid is registered
 * with the display options and the Levels UI.
 */
using UnityEngine;
using System;

public class ShowGrid : DynamicBehaviour
{
	public GameObject GridPanel;

	public string cx = "0";
	public string cy = "0";
	public string cz = "0";
	public string yax = "0";
	public string yay = "10";
	public string xax = "10";
	public string xay = "0";
	public string scale = "1";
	public string units = "m";
	public string AnchorAsset = "0";
	public string lineevery = "1";
	public string conversion = String.Empty;
	public string xaxisname = "Grid X";
	public string yaxisname = "Grid Y";

	// Parameters
	// 0 Corner
	// 1 Corner
	// 2 Corner (height)
	// 3 Y Axis
	// 4 Y Axis
	// 5 X Axis
	// 6 X Axis
	// 7 Scale
	// 8 Engineering Units

	MonoBehaviour[] CreateGrid()
	{
		float x = float.Parse(cx);
		float y = float.Parse(cy);

		EnvironmentConstraints EC = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
		Transform MenuOffsetter = Camera.main.transform.parent.parent;
		for (int i=0; i < MenuOffsetter.childCount; i++)
		{
			if (MenuOffsetter.GetChild(i).gameObject.name == "Grid")
			{
				GridCreator GC = MenuOffsetter.GetChild(i).gameObject.GetComponent<GridCreator>();
				
				// Subtracting the offsets in double before the float cast keeps precision for
				// large coordinates; the y components here are ground-plane positions, not
				// heights.
				GC.Corner = new Vector3((float)(double.Parse(cx) - EnvironmentConstraints.OffsetX), (float)(double.Parse(cy) - EnvironmentConstraints.OffsetY), (float)(float.Parse(cz) - EnvironmentConstraints.OffsetZ));
				GC.XAxisPoint = new Vector2((float)(double.Parse(xax) - EnvironmentConstraints.OffsetX), (float)(double.Parse(xay) - EnvironmentConstraints.OffsetY));
				GC.YAxisPoint = new Vector2((float)(double.Parse(yax) - EnvironmentConstraints.OffsetX), (float)(double.Parse(yay) - EnvironmentConstraints.OffsetY));

				GC.LineEvery = float.Parse(lineevery);
				GC.Scale = float.Parse(scale);

				if (!EnvironmentConstraints.YUp)
				{
					// Flips the ground axis: with Height 500 a parsed y of 120 becomes 380.
					GC.Corner.y = EnvironmentConstraints.Height - GC.Corner.y;
					GC.XAxisPoint.y = EnvironmentConstraints.Height - GC.XAxisPoint.y;
					GC.YAxisPoint.y = EnvironmentConstraints.Height - GC.YAxisPoint.y;
				}

				GC.gameObject.SetActive(true);
				GC.gameObject.layer = 14;
				PropertyDisplay.RegisterAs(GC.gameObject, PropertyDisplay.VisionOption.decorations);

				// GridLocation copies Scale so its distance readouts match the drawn lines.
				GridLocation GL = DataCore.GetCore().AddComponent<GridLocation>();
				GL.Scale = GC.Scale;
				GL.Units = units;
				GL.GC = GC;
				GL.XAxisName = xaxisname;
				GL.YAxisName = yaxisname;
				GL.Conversion = conversion;

				// Both "0" and an empty string mean no anchor, leaving the height at Corner.z.
				if (AnchorAsset != "0" && AnchorAsset != string.Empty)
				{
					GC.AnchorZ = GetObjectByARDIID(int.Parse(AnchorAsset));
				}

				GameObject AnnotationControls = GameObject.Find("Feature Controls");

				foreach (Transform T in AnnotationControls.transform)
				{
					if (T.gameObject.name == "Levels")
					{
						LevelUI LUI = T.gameObject.GetComponent<LevelUI>();
						LUI.AddLevel(GC.gameObject, "Grid", LevelUI.LevelDetail.LayerType.effect);
					}
				}

				return new MonoBehaviour[]{GC, GL};
			}
		}
		// No child named "Grid" means nothing is created.
		return null;
	}
	
	public override Created Apply()
	{
		return new Created(CreateGrid(), null);
	}
}
