/*
 * Sets the chosen asset id as AroundAsset on whichever builder is assigned, then closes and hides
 * the asset browser.
 */
using UnityEngine;

public class UIAssetButton : MonoBehaviour
{
	public int ARDIID;

	public OptimisedEnvBuild Builder;
	public TrainingEnvBuild TrainingBuilder;

	public AssetBrowser Brw;

	public void SelectAsset()
	{
		// Builder takes precedence, and TrainingBuilder is used only when Builder is unset.
		if (Builder != null)
			Builder.AroundAsset = ARDIID;
		else
			TrainingBuilder.AroundAsset = ARDIID;
		Brw.CloseBrowser();
		((Component)Brw).gameObject.SetActive(false);
	}
}
