/*
 * Each frame computes A and B with the chosen operation and writes the result into the property
 * bound by name through InteractionSystem. The write happens only when the result differs from the
 * value already stored.
 */
using UnityEngine;

public class PropertyMath : MonoBehaviour, ISharedPropertyUser
{
	public enum FunctionType {minus,plus,divide,mult,mod};
	public string Property;
	public float A;
	public float B;
	public FunctionType Function=FunctionType.minus;
	private float Vl;
	LatePropertyBinding LP;

    // Use this for initialization
    void Start()
    {
        LP = InteractionSystem.DependLate(this.gameObject, this, Property);
    }
    
    // Update is called once per frame
    void Update()
    {
        // Stays null until the late binding resolves, and nothing is written before then.
        if (LP.Prop == null)
        {
            return;
        }

        switch(Function)
		{
		 case FunctionType.minus:
		 Vl=A-B;
		 break;
		 case FunctionType.divide:
		 Vl=A/B;
		 break;
		 case FunctionType.mult:
		 Vl=A*B;
		 break;
		 case FunctionType.plus:
		 Vl=A+B;
		 break;
		 case FunctionType.mod:
		 Vl=A%B;
		 break;
		}
		
        // For example, A=7, B=3 with mod gives 1, which is written once and then skipped while
        // unchanged.
        if (Vl != LP.Prop.AsFloat)
        {
			LP.Prop.SetNumeric(Vl, true);
        }
   
    }

    public void PropertyUpdated()
    {
	    
    }
}
