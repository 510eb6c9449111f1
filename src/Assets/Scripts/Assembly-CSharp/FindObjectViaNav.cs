/*
 * Offers a staged menu for finding isolation points linked to this object. A call with
 * ActiveSubItem -1 lists them as sub items. Picking one stores its target in Point and offers four
 * actions. Picking an action then builds a NavRoute, a FlyRoute or a Teleport on a new GameObject.
 * GO holds that object and is shared by all three builders, so each new one replaces the last.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class FindObjectViaNav : Interaction
{
	public GameObject Target;

	public float Offset = 0.01f;

	public float TargetSize = 2f;

	public Material Indicator;

	public Texture2D Black;

	public GUISkin Skin;

	private NavMeshPath PathToFollow;

	private LinearTimer Fade;

	private GameObject OB;

	private LinearTimer ButtonFade;

	private LinearTimer Tmr;

	private Quaternion FromRotation;

	private Quaternion ToRotation;

	/// <summary>
	/// Filled in the same order as the sub items added at the -1 stage, so a sub item index selects
	/// the matching link.
	/// </summary>
	private List<ConnectedTo> Links = new List<ConnectedTo>();

	private GameObject Point;

	private NavRoute Route;

	private FlyRoute FRoute;

	private GameObject GO;

	public override void Interact(Interactor I)
	{
		// Once a NavRoute exists, each call resets the label, removes OB and clears Point, so a
		// later non -1 choice is read as a link pick again.
		if (Route != null)
		{
			Name = "Find...";
			if (OB != null)
			{
				Object.Destroy(OB);
			}
			OB = null;
			Point = null;
		}
		if (I.ActiveSubItem == -1)
		{
			Point = null;
			Links.Clear();
			ConnectedTo[] components = GetComponents<ConnectedTo>();
			for (int i = 0; i < components.Length; i++)
			{
				// Only isolation-point connections are listed; other ConnectedTo types are
				// skipped.
				if (components[i].CType == ConnectedTo.ConnectionType.isolationpoint)
				{
					Links.Add(components[i]);
					I.Subs.Add(new InteractionSubItem(components[i].Name));
				}
			}
		}
		else if (Point == null)
		{
			// ActiveSubItem must index Links as filled by the previous -1 call.
			Point = Links[I.ActiveSubItem].To;
			I.Subs.Add(new InteractionSubItem("Find Route"));
			I.Subs.Add(new InteractionSubItem("Walk To"));
			I.Subs.Add(new InteractionSubItem("Go To"));
			I.Subs.Add(new InteractionSubItem("Cancel"));
		}
		else
		{
			// Index 3, Cancel, matches no branch, so nothing is built.
			if (I.ActiveSubItem == 0)
			{
				this.CreatePath(Point);
			}
			if (I.ActiveSubItem == 1)
			{
				this.CreateWalkingPath(Point);
			}
			if (I.ActiveSubItem == 2)
			{
				this.CreateTransport(Point);
			}
		}
	}

	private void CreateTransport(GameObject G)
	{
		// Only one helper object is kept: the previous teleporter or route object is destroyed
		// first.
		if (GO != null)
		{
			Object.Destroy(GO);
		}
		GO = new GameObject("Teleporter");
		Teleport teleport = GO.AddComponent<Teleport>();
		teleport.Tex = Black;
		teleport.Dest = G;
	}

	private void CreatePath(GameObject G)
	{
		if (GO != null)
		{
			Object.Destroy(GO);
		}
		GO = new GameObject("Navigation");
		// The earlier route is cancelled before the field is pointed at the new component.
		if (Route != null)
		{
			Route.Cancel();
			Object.Destroy(Route.gameObject);
		}
		Route = GO.AddComponent<NavRoute>();
		Route.Target = G;
		Route.Destination = G;
		Route.Indicator = Indicator;
		Route.TargetSize = 1f;
	}

	private void CreateWalkingPath(GameObject G)
	{
		if (GO != null)
		{
			Object.Destroy(GO);
		}
		GO = new GameObject("Navigation");
		if (FRoute != null)
		{
			FRoute.Cancel();
			Object.Destroy(FRoute.gameObject);
		}
		// The walking choice uses a FlyRoute moving at 2.2, not a NavRoute.
		FRoute = GO.AddComponent<FlyRoute>();
		FRoute.Target = G;
		FRoute.Destination = G;
		FRoute.Speed = 2.2f;
	}
}
