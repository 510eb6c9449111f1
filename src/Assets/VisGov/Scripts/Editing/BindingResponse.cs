using UnityEngine;

// Binds a member of another component (eg. the speed of a spin) to a shared property.
// Made by DynamicBehaviour.ParseFloat/ParseString for parameters written "[Property]",
// "[Property:*:a:b]" (value * a + b) or "[Property:r:a:b]" (the property's range mapped onto a..b).
public class BindingResponse : MonoBehaviour, ISharedPropertyUser
{
	public enum BindingMode { copy, direct, range }

	public string ComponentProperty;	// Member of Comp to set
	public string IncomingProperty;		// Shared property to follow
	public MonoBehaviour Comp;
	public BindingMode Mode = BindingMode.copy;
	public float Alpha;
	public float Beta = 1;
	public bool Formatted;				// Copy the formatted text of the variable rather than its raw value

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

		string V = Prop.Prop.Value;
		if (V == "^" || (Mode != BindingMode.copy && float.IsNaN(Prop.Prop.AsFloat)))
		{
			return;
		}

		switch (Mode)
		{
			case BindingMode.copy:
				if (Formatted && Prop.Prop is SharedVariable)
				{
					V = ((SharedVariable)Prop.Prop).AsString();
				}
				break;
			case BindingMode.direct:
				V = (Prop.Prop.AsFloat * Alpha + Beta).ToString();
				break;
			case BindingMode.range:
				float Perc = Prop.Prop.AsFloat;
				SharedVariable SV = Prop.Prop as SharedVariable;
				if (SV != null && SV.Maximum != SV.Minimum)
				{
					Perc = Mathf.InverseLerp(SV.Minimum, SV.Maximum, Perc);
				}
				V = Mathf.Lerp(Alpha, Beta, Perc).ToString();
				break;
		}
		Target.SetValue(V);
	}
}
