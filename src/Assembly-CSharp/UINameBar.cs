/*
 * Shows the site name and the current display mode name from DisplayModeBase. Update does work
 * only when the mode name differs from the last one seen. A real mode shows the mode name with the
 * small site name, and an empty, null or "None" mode shows only the big site name.
 */
using UnityEngine;
using UnityEngine.UI;

public class UINameBar : MonoBehaviour
{
	private DisplayModeBase DMB;

	public Text BigName;

	public Text SmallName;

	public Text ModeName;

	public UIToggleDisplay Disp;

	private string LastName = string.Empty;

	private string SiteName = "Site Name";

	private void Start()
	{
		DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
	}

	public void ForceUpdate()
	{
		// Any value other than the current mode name makes the next Update redraw the labels.
		LastName = "Yayahaosibusbg";
	}

	public void SetSiteName(string S)
	{
		SiteName = S;
		BigName.text = S;
		SmallName.text = S;
	}

	private void Update()
	{
		if (!(DMB.ModeName != LastName))
		{
			return;
		}
		// While the panel shows its closed sprite, the labels are left alone but LastName is still
		// updated. A mode change made then is not shown until the next change or a ForceUpdate
		// call.
		if (((Component)this).gameObject.GetComponent<Image>().sprite != Disp.ClosedImage)
		{
			if (DMB.ModeName != null && DMB.ModeName != string.Empty && DMB.ModeName != "None")
			{
				ModeName.text = DMB.ModeName;
				((Component)ModeName).gameObject.SetActive(value: true);
				((Component)SmallName).gameObject.SetActive(value: true);
				((Component)BigName).gameObject.SetActive(value: false);
			}
			else
			{
				((Component)ModeName).gameObject.SetActive(value: false);
				((Component)SmallName).gameObject.SetActive(value: false);
				((Component)BigName).gameObject.SetActive(value: true);
			}
		}
		LastName = DMB.ModeName;
	}
}
