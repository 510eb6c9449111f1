/*
 * On start, a coroutine downloads the file at URL, builds a model from its text, parents it here
 * with an identity local transform and gives it Mat; failures are logged.
 */
using UnityEngine;
using System.Collections;

public class PlyMeWithModels : MonoBehaviour
{
	public string URL = "file:///c/tmp/final.ply";
	public Material Mat;

	IEnumerator LoadPLYModel()
	{
		WWW Request = new WWW(URL);
		// Suspends the coroutine until the download completes.
		yield return Request;
		if (string.IsNullOrEmpty(Request.error))
		{
			GameObject go = PLYImport.ImportPLYFile(Request.text);
			if (go == null)
			{
				Debug.LogError("Failed To Load: " + URL);
				yield break;
			}
			go.transform.SetParent(transform, true);
			// Resetting after parenting makes the model match this object's placement.
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;
			MeshRenderer R;
			R = go.GetComponent<MeshRenderer>();
			R.material = Mat;
		}
		else
		{
			Debug.LogError("Failed To Load: " + URL);
		}
	}

	void Start()
	{
		StartCoroutine(LoadPLYModel());
	}
}
