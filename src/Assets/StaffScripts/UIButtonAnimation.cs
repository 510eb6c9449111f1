/*
 * Mirrors a shared property onto an Animator. The bool named BooleanName is true only when the
 * value is "1", and UnknownName is true only when the value is "^". The property link is fetched
 * in Start and retried every frame in Update until it is found. Start, OnEnable and that retry all
 * re-apply the state through PropertyUpdated.
 */
using UnityEngine;

// Quick little animation handler for UI buttons and such
public class BooleanAnimationResponse : MonoBehaviour, ISharedPropertyUser {
	public string			PropertyName;
	public string			BooleanName;
	private SharedProperty		SP;
    public string  UnknownName = "Unknown";
    
	// Initialisator
	void Start ()
    {
        SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
        PropertyUpdated();
    }
    
    // Update is called once per frame
    void Update()
    {
        if (SP == null)
        {
            SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
            PropertyUpdated();
        }
    }

    public void PropertyUpdated()
    {
        Animator anim = GetComponent<Animator>();
        // Without an Animator nothing is set, and the SP lookup below is skipped too.
        if (anim == null)
            return;
        
        bool State = false;
        
        if (SP == null)
            SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);

        if (SP != null)
        {
            if (SP.Value == "1")
                State = true;
            anim.SetBool(BooleanName, State);
            
            if (SP.Value == "^")
            {
                anim.SetBool(UnknownName, true);
            }
            else
            {
                anim.SetBool(UnknownName, false);
            }

        }
       
    }

    // OnEnabled handler
    void OnEnable()
    {
        PropertyUpdated();
    }
}
