//Told when a shared property it depends on changes.
public interface ISharedPropertyUser
{
	void PropertyUpdated();
}
