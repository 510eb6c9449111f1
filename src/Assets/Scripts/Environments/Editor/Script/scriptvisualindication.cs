/*
 * pointat instantiates an active copy of an inactive prefab, parents it to the target, and places
 * it at the target's render-bound centre shifted one unit along the clone's own up axis. Begin
 * calls Finished only when the target is missing. Otherwise the clone stays until Skip or Cleanup
 * destroys it.
 */
using UnityEngine;

using static ScriptSystem2;

public class pointat : ScriptStep 
{
		public string Target;
		public string With;
		GameObject Targ;
		GameObject Clone;

		public override void Begin() 
		{
				Targ = Parent.GetObjectByName (Target);
				GameObject Prefab = Parent.GetInactiveObjectByName (With);

				if(Targ == null)
				{
						Debug.LogError ("UNABLE TO FIND TARGET: " + Target);
						Finished ();
						return;
				}
				// Setting the parent before the position keeps the clone following the target
				// afterwards.
				Clone = Object.Instantiate(Prefab);		
				Activate (Clone);

				Clone.transform.parent = Targ.transform;
				Clone.transform.position = Targ.GetComponent<Renderer>().bounds.center;
				// Translate uses the clone's local axes, so the one-unit lift follows the clone's
				// rotation.
				Clone.transform.Translate (0,1,0);

		}
		void Activate(GameObject G)
		{
			G.active = true;
				for(int i=0; i < G.transform.childCount; i++)
				{
					Activate(G.transform.GetChild(i).gameObject);
				}
		}
		public override void Skip()
		{
			Object.Destroy(Clone);
			Clone = null;
		    Finished();
		}

		public override void Cleanup() {
				if(Clone !=null)
				{
						Object.Destroy(Clone);
						Clone = null;
				}

				base.Cleanup ();
		}
}
