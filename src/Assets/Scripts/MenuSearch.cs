/*
 * Runs a search panel: typing in the text field queries SearchIndex, the matches appear as a list
 * in the side submenu, and picking one stores it in Chosen and unlocks action buttons. Draw and
 * SubMenu share this state across GUI passes. Draw shows the query field and the buttons for the
 * chosen object, while SubMenu draws the lists those buttons open. The Find options start guided
 * navigation, a walking route or a teleport to the chosen object, and new guided and walking
 * routes replace ones this menu made before.
 */
using UnityEngine;

public class MenuSearch :MenuModule
{
	string SearchFor=string.Empty;
	/// <summary>
	/// Current matches: null hides the list, and an empty array shows "No Matches Found".
	/// </summary>
	SearchIndex.SearchResult[] Results;
	SearchIndex.SearchResult Chosen;
	NavRoute Route;
	FlyRoute FRoute;
	/// <summary>
	/// Set when the renderer's bounds reach more than 5 units from centre on any axis; big objects
	/// get no Find button.
	/// </summary>
	bool ChosenIsBig;
	bool ShowFindMenu;
	bool ShowInteractionMenu;
	bool IsInteractive;
	Interactor Int;
	/// <summary>
	/// Interaction picked from the top-level list; it is invoked again with the selected sub item
	/// when the interactor offers sub choices.
	/// </summary>
	string ActiveInteraction;

	public MenuSearch()
	{
		Name = "Search";
	}
	public override float Draw (float width)
	{
		float ypos=0;

		string last = SearchFor;
		var prevcol = GUI.color;
		// The field turns red when there are no matches; green is applied second, so it wins
		// whenever a result is chosen.
		if(Results==null || Results.Length==0)
		{
			GUI.color = Color.red;
		}
		if(Chosen!=null)
		{
			GUI.color=Color.green;
		}
		SearchFor = GUI.TextField(new Rect(0,0,width,28),SearchFor);
		GUI.color = prevcol;
		// The search only reruns when the text changed, so it is not requeried every GUI pass, and
		// a new query drops the old choice.
		if(SearchFor!=last)
		{
			if(SearchFor!=string.Empty)
			{
				Results=SearchIndex.Search(SearchFor,false,false);
				Chosen=null;
			}
		}
		// Clearing the field hides the list but keeps any chosen result.
		if(SearchFor==string.Empty)
		{
			Results=null;
		}
		ypos+=35;
		if(Chosen!=null)
		{
			if(!ChosenIsBig)
			{
				if(GUI.Button(new Rect(0,ypos,width,25),"Find"))
				{
					ShowFindMenu = !ShowFindMenu;
				}
				ypos+=30;
			}
			if(GUI.Button(new Rect(0,ypos,width,25),"Popup"))
			{
				IndustrialUI.Interact(Chosen.GO);
				Parent.Hide();
			}
			ypos+=30;
			if(IsInteractive)
			{
				if(GUI.Button(new Rect(0,ypos,width,25),"Interact"))
				{
					ShowInteractionMenu = !ShowInteractionMenu;
					if(ShowInteractionMenu)
					{
						try
						{
						Int = new Interactor(Chosen.GO);
						}catch{}
					}
				}
				ypos+=30;
			}
			if(GUI.Button(new Rect(0,ypos,width,25),"Interact"))
			{
				IndustrialUI.Interact(Chosen.GO);
				Parent.Hide();
			}
		}
		// With a choice, the height is where the stacked buttons end, e.g. 35 + 30 (Find) + 30
		// (Popup) + 30 (first Interact) = 125; without one, it is just the field row.
		if(Chosen!=null)
		{
			return ypos;
		}
		return 30f;
		
	}
	public override void SubMenu (float width)
	{
		float ypos=base.ypos;
		if(Results!=null)
		{
			GUIStyle Fill = GUI.skin.GetStyle("SearchResults");
			GUIStyle Desc = GUI.skin.GetStyle("SearchResultDesc");
			
			if(Results.Length==0)
			{
				GUI.Box(new Rect(Screen.width-(width+20)-200,ypos,200,30),"No Matches Found");
			}
			else
			{
				// Each row is 30 px, and a list that would run past the screen bottom is shifted
				// up so it ends 10 px above it, e.g. ypos 100 with 30 rows (900) on a 768 screen
				// moves ypos by 242 to -142.
				float height = 30*Results.Length;
				if(height+ypos>Screen.height)
				{
					ypos-=height+ypos-Screen.height+10;
				}
				Rect Backing = new Rect(Screen.width-(width+20)-210f,ypos,210f,height+10);
				// BlockoutRect takes the backing in bottom-origin screen coordinates, so y is
				// flipped from the top-origin GUI rect.
				ControlSystem.BlockoutRect(new Rect(Backing.x,Screen.height-Backing.y-height,210f,height+10));
				GUI.Box(Backing,string.Empty);
				ypos+=5;

				foreach (SearchIndex.SearchResult Res in Results)
				{
					if(GUI.Button(new Rect(Screen.width-(width+20)-200,ypos,195,30),Res.Name,Fill))
					{
						Chosen=Res;

						// The flags are reset so a previous choice's values do not carry over, and
						// nulling Results closes the list.
						ChosenIsBig=false;
						IsInteractive=false;
						Results=null;
						if(Chosen.GO.GetComponent<Renderer>()!=null)
						{
							Bounds bounds= Chosen.GO.GetComponent<Renderer>().bounds;
							if(bounds.extents.x>5 || bounds.extents.y>5 || bounds.extents.z >5)
							{
								ChosenIsBig=true;
							}
						}

						{
							Interaction PI = Chosen.GO.GetComponent<Interaction>();
							if(PI!=null)
							{
								IsInteractive = true;
								Int = new Interactor(Chosen.GO.gameObject);
							}
						}
					}
					GUI.Label(new Rect(Screen.width-(width+20)-200,ypos,195,30),Res.Desc,Desc);
					ypos+=30;
				}

			}
		}

		if(ShowInteractionMenu)
		{


			// The interaction list starts 65 px below the results position.
			ypos+=65;
			// With no pending sub choices, the top-level interactions are shown; an interaction
			// that yields sub choices keeps the menu open, and the next pass lists those instead.
			if(Int.Subs.Count==0)
			{
				float heights = Int.Interactions.Count*30;
				Rect Backing = new Rect(Screen.width-(width+20)-210f,ypos,210f,heights+10);
				ControlSystem.BlockoutRect(new Rect(Backing.x,Screen.height-Backing.y-heights,210f,heights+10));

				GUI.Box(Backing,string.Empty);
				ypos+=5;


			foreach(string str in Int.Interactions)
			{

				if(GUI.Button(new Rect(Screen.width-(width+20)-200,ypos,195,25),str))
				{
					Int.Interact(str);
					ActiveInteraction=str;
					if(Int.Subs.Count==0)
					{
						ShowInteractionMenu=false;
						Parent.Hide();
					}
				}
				ypos+=30;


			}
			}
			else
			{
				float heights = Int.Subs.Count*30;
				Rect Backing = new Rect(Screen.width-(width+20)-210f,ypos,210f,heights+10);
				ControlSystem.BlockoutRect(new Rect(Backing.x,Screen.height-Backing.y-heights,210f,heights+10));
				GUI.Box(Backing,string.Empty);
				ypos+=5;
				for(int i=0;i<Int.Subs.Count;i++)
				{

						if(GUI.Button(new Rect(Screen.width-(width+20)-200,ypos,195,25),Int.Subs[i].Name))
						{
							// The index must be set before the remembered interaction is invoked
							// again so that it applies that sub item; the menu closes once no sub
							// choices remain.
							Int.ActiveSubItem=i;
							Int.Interact(ActiveInteraction);
							if(Int.Subs.Count==0)
							{
								ShowInteractionMenu=false;
								Parent.Hide();
							}
						}

					ypos+=30;
				}
			}
		}
		if(ShowFindMenu)
		{
			ypos+=35;
			float height = 90;
			Rect Backing = new Rect(Screen.width-(width+20)-210f,ypos,210f,height+10);
			ControlSystem.BlockoutRect(new Rect(Backing.x,Screen.height-Backing.y-height,210f,height+10));
			GUI.Box(Backing,string.Empty);
			ypos+=5;
			if(GUI.Button(new Rect(Screen.width-(width+20)-200,ypos,195,25),"Guide To"))
			{
				GameObject nobj = new GameObject("Navigation");
				// The earlier guided route is cancelled and its object destroyed, so only one
				// NavRoute from this menu stays alive.
				if(Route!=null)
				{
					Route.Cancel();
					Object.Destroy(Route.gameObject);
				}
				Route = nobj.AddComponent<NavRoute>();
				Route.Target = Chosen.GO;
				Route.Destination = Chosen.GO;
				Route.Indicator = Parent.NavMaterial;
				Route.TargetSize=1f;
				Parent.Toggle();
				ShowFindMenu=false;
			}
			ypos+=30;

			if(GUI.Button(new Rect(Screen.width-(width+20)-200,ypos,195,25),"Walk To"))
			{
				GameObject nobj = new GameObject("Navigation");
				if(Route!=null)
				{
					Route.Cancel();
					Object.Destroy(Route.gameObject);
				}
				// Walking replaces both an earlier guided route and an earlier walking route.
				if(FRoute!=null)
				{
					FRoute.Escaped();
					Object.Destroy(FRoute.gameObject);
				}
				FRoute = nobj.AddComponent<FlyRoute>();
				FRoute.Target = Chosen.GO;
				FRoute.Destination = Chosen.GO;
				FRoute.Speed=2.2f;
				ShowFindMenu=false;
				Parent.Toggle();
			}
			ypos+=30;
			if(GUI.Button(new Rect(Screen.width-(width+20)-200,ypos,195,25),"Go To"))
			{
				// A new Teleport object is created on each press, with no cleanup of earlier ones.
				GameObject nobj = new GameObject("Teleporter");
				Teleport TP = nobj.AddComponent<Teleport>();
				TP.Tex = Parent.BlankTex;
				TP.Dest = Chosen.GO;
				Parent.Toggle();
				ShowFindMenu=false;
			}
		}
	}
	/// <summary>
	/// Moves the main camera 2 units above the navmesh point nearest Dest (searched within 8 units
	/// on area bit 0) and turns it toward Dest; Tare runs even when no point is found.
	/// </summary>
	public void GoToTarget(GameObject Dest)
	{
		UnityEngine.AI.NavMeshHit hit;
		if(UnityEngine.AI.NavMesh.SamplePosition(Dest.transform.position,out hit,8,(1 << 0)))
		{
			Camera.main.transform.position = new Vector3(hit.position.x,hit.position.y+2,hit.position.z);
			Vector3 dif = hit.position - Dest.transform.position;
			// Points within 3 units are pushed 2.5 units horizontally away from Dest, because
			// scale is 2.5 over the flat distance (e.g. distance 1 gives scale 2.5); the camera
			// only moves there if the pushed point is within 1 unit of the navmesh.
			if(dif.magnitude<3)
			{
				Vector3 pos1 = new Vector3(hit.position.x, hit.position.y, hit.position.z);
				Vector3 pos2 = new Vector3(Dest.transform.position.x, hit.position.y, Dest.transform.position.z);
				float dist = (pos1-pos2).magnitude;
				float scale = 2.5f/dist;
				UnityEngine.AI.NavMeshHit hit2 = hit;
				Vector3 testpos = pos1;
				testpos = pos1+(pos1-pos2)*scale;
				if(UnityEngine.AI.NavMesh.SamplePosition(testpos,out hit2,1f,(1 << 0)))
				{
					Camera.main.transform.position = new Vector3(hit2.position.x,hit2.position.y+2,hit2.position.z);
				}
			}
			
			Camera.main.transform.LookAt(Dest.transform);
		}
		Camera.main.GetComponent<CameraAndMovement>().Tare();
	}
	/// <summary>
	/// The base height is 90, plus 30 each for the big and interactive flags, so both set gives
	/// 150; with no choice it is 30.
	/// </summary>
	public override float GetHeight ()
	{
		if(Chosen!=null)
		{
			float results = 30+30+30;
			if(ChosenIsBig)
			{
				results+=30;
			}
			if(IsInteractive)
			{
				results+=30;
			}
			
			return results;
		}
		return 30;
	}
}
