// Content of a MapUI add-on pull-down (AdditionalFunction).
public interface AdditionalMenuFunction
{
	/// <summary>
	/// Draws the content at the width the pull-down gives it.
	/// </summary>
	void Draw(float Width);
	float GetWidth();
	float GetHeight();
	void OnExpand();
	void OnCollapse();
}
