using UnityEngine;

public class UIAssetButton : MonoBehaviour
{
	public int ARDIID;

	public OptimisedEnvBuild Builder;

	public AssetBrowser Brw;

	public void SelectAsset()
	{
		Builder.AroundAsset = ARDIID;
		Brw.CloseBrowser();
		((Component)Brw).gameObject.SetActive(false);
	}
}
