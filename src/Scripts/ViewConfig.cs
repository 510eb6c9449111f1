/// <summary>
/// Plain data for a named view's file, granularity and tag-to-property mappings.
/// </summary>
public class ViewConfig
{
	public string Name;
	public string Filename;
	public int Granularity;
	public Mapping[] DataMapping;

}

public class Mapping
{
	public string FromTag;
	public string ToProperty;
}
