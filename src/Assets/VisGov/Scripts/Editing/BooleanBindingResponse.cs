using UnityEngine;

// Sets a bool member of another component from a shared property: true while the
// property's value is one of AcceptedValues (made for parameters written "[Property|1|3]").
public class BooleanBindingResponse : MonoBehaviour, ISharedPropertyUser
{
	public string ComponentProperty;	// Member of Comp to set
	public string IncomingProperty;		// Shared property to follow
	public MonoBehaviour Comp;
	public int[] AcceptedValues = new int[] { 1 };

	private LatePropertyBinding Prop;
	private BindingReflectionOptions Target;

	void Start()
	{
		Prop = InteractionSystem.DependLate(gameObject, this, IncomingProperty);
		if (Prop.OK)
		{
			PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		if (Comp == null || Prop == null || Prop.Prop == null)
		{
			return;
		}
		if (Target == null)
		{
			Target = BindingReflectionOptions.Get(Comp, ComponentProperty);
			if (Target == null)
			{
				Debug.LogWarning("Binding: " + Comp.GetType().Name + " has no member " + ComponentProperty);
				Comp = null;
				return;
			}
		}

		float F = Prop.Prop.AsFloat;
		if (float.IsNaN(F))
		{
			return;
		}

		bool On = false;
		foreach (int A in AcceptedValues)
		{
			if (A == (int)F)
			{
				On = true;
				break;
			}
		}
		Target.SetValue(On ? "1" : "0");
	}
}
