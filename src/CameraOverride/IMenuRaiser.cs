// Whoever opens the InteractionMenu; told which option was picked.
public interface IMenuRaiser
{
	/// <summary>
	/// S is the text of the option chosen in the InteractionMenu.
	/// </summary>
	void SelectedMenuItem(string S);
}
