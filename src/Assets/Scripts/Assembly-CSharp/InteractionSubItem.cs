// One entry of an interaction's submenu (Interactor.Subs).
public class InteractionSubItem
{
	public string Name;

	public InteractionSubItem(string N)
	{
		Name = N;
	}
}
