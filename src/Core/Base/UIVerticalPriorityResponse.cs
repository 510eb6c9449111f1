using UnityEngine;

// Raises its card to the top of the UIVerticalManager while the property (an alert state) is active.
public class UIVerticalPriorityResponse : MonoBehaviour, ISharedPropertyUser {
	public string PropertyName;
	public UIVerticalManager Manager;
	private SharedProperty SP;
	private bool Raised = false;

	void Start()
	{
		SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
		PropertyUpdated();
	}

	void Update()
	{
		if (SP == null)
		{
			SP = InteractionSystem.DependAlways(gameObject, this, PropertyName);
			if (SP != null)
				PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		if (SP == null || Manager == null)
			return;

		bool Active = SP.Value == "1";
		if (Active != Raised)
		{
			Raised = Active;
			Manager.SetPriority(GetComponent<RectTransform>(), Active);
		}
	}
}
