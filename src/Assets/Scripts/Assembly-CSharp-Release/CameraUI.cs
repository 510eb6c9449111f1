using UnityEngine;
using UnityEngine.UI;

// Security camera viewer: CameraUIButtons name a camera of the CameraSystem, whose feed is then shown on Display
public class CameraUI : MonoBehaviour
{
	public RawImage Display;	// Where the chosen feed is shown
	public Text Title;			// Name of the camera shown (optional)
	public string Active = string.Empty;

	private CameraSystemTexture Current;

	public void ActivateCamera(string Name)
	{
		if (Current != null)
		{
			Destroy(Current);
			Current = null;
		}
		Active = string.Empty;

		CameraFeed Feed = CameraSystem.instance != null ? CameraSystem.instance.GetFeed(Name) : null;
		if (Feed == null)
		{
			Debug.LogWarning("No camera feed named " + Name);
			if (Title != null)
				Title.text = string.Empty;
			return;
		}

		if (Display.material == null)
			Display.material = new Material(Shader.Find("UI/Default"));
		Current = Display.gameObject.AddComponent<CameraSystemTexture>();
		Current.Feed = Feed;
		Active = Name;
		if (Title != null)
			Title.text = Name;
	}
}
