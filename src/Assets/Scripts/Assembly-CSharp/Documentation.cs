/*
 * Offers a list of documents as interaction sub-items and opens the chosen document's URL. When no
 * sub-item is chosen (-1), it adds one sub-item per document; otherwise the chosen index selects
 * the URL.
 */
using UnityEngine;

[System.Serializable]
public class DocumentationDoc
{
	public string Name;

	public string URL;
}

public class Documentation : Interaction
{
	public DocumentationDoc[] Documents;

	public override void Interact(Interactor I)
	{
		if (I.ActiveSubItem == -1)
		{
			foreach (DocumentationDoc documentationDoc in Documents)
			{
				I.Subs.Add(new InteractionSubItem(documentationDoc.Name));
			}
		}
		else
		{
			Application.OpenURL(Documents[I.ActiveSubItem].URL);
		}
	}
}
