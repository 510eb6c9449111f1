/*
 * Toggles Target between open and closed on each use, either by fading it through FaderSystem or
 * by playing the Laminator on this object forwards or backwards. Faded tracks the current state
 * and the shown Name switches after each use. Running is cleared at the end, so the interaction
 * finishes at once.
 */
using UnityEngine;

public class OpenClose : Interaction
{
    public enum OpenMethod {fade,animate};
    public OpenMethod Method=OpenMethod.fade;    
	public GameObject Target;
	public string RemoveName="Open";
	public string ReplaceName="Close";
	bool Faded;

   public override void Interact(Interactor I) 
    {
        
        if (Target != null)
        {
            if (Method == OpenMethod.fade)
            {

                FaderSystem fad = DataCore.GetCore().GetComponent<FaderSystem>();

                if (!Faded)
                {
                    fad.FadeItem(Target, 0.2f, true, true, 250);
                    Faded=true;
                    Name=RemoveName;
                }
                else
                {
                    fad.UnFadeItem(Target, true);
                    Name=ReplaceName;
                    Faded=false;
                }
            }
            else
            {
                Laminator l = gameObject.GetComponent<Laminator>();
                // Opening plays from Perc 0 forward at speed 0.5; closing plays from Perc 1
                // backward at -0.5. Looping is off in both cases.
                if(!Faded)
                {
                    Name=RemoveName;
                    Faded=true;
					l.Loop=false;
					l.Perc=0;
					l.Speed=0.5f;
                }
                else
                {
                    Name=ReplaceName;
                    Faded=false;
					l.Loop=false;
					l.Perc=1;
					l.Speed=-0.5f;
                }
            }
        }
        else
        {

          Debug.Log("Can't open or close - target not found.");
        }
        
        Running=false;
    }

    public override bool isReady()
    {
	// Always ready, so use never waits on a condition.
	return true;
    }

}
