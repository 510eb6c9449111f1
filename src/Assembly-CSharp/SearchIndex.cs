/*
 * Indexes searchable Identity objects and one "Group" entry per distinct tag found on Tagged
 * objects, sorted by name. Static helpers find the instance on the DataCore object and run
 * case-insensitive text searches or ID lookups on it. The index loads in Awake, and Refresh
 * rebuilds it after the scene changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SearchIndex : MonoBehaviour
{
	private void Awake()
	{
		this.Reload();
	}

	public void Reload()
	{
		List<SearchIndex.SearchResult> list = new List<SearchIndex.SearchResult>();
		List<Identity> list2 = new List<Identity>();
		// Holds the tags already indexed, so a tag shared by many objects yields one entry.
		List<string> list3 = new List<string>();
		Debug.Log("Reindexing!");
		foreach (object obj in UnityEngine.Object.FindObjectsOfType(typeof(Identity)))
		{
			Identity identity = (Identity)obj;
			if (identity != null && identity.Searchable)
			{
				SearchIndex.SearchResult searchResult = new SearchIndex.SearchResult(identity.Name, identity.Description, identity.gameObject);
				searchResult.ID = identity.ARDIID;
				list.Add(searchResult);
			}
		}
		foreach (object obj2 in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)))
		{
			Tagged component = ((GameObject)obj2).GetComponent<Tagged>();
			if (component != null)
			{
				foreach (string text in component.Tags)
				{
					if (!list3.Contains(text))
					{
						list3.Add(text);
						// Group entries have no GameObject and keep the default ID 0. Desc "Group"
						// is how searches tell them apart.
						list.Add(new SearchIndex.SearchResult(text, "Group", null));
					}
				}
			}
		}
		// Results are ordered by Name, so search output follows name order.
		list.Sort((SearchIndex.SearchResult p1, SearchIndex.SearchResult p2) => p1.Name.CompareTo(p2.Name));
		this.PossibleResults = list.ToArray();
	}

	/// <summary>
	/// Matching is by substring, so "door" matches "Front Door". If the name doesn't match, the
	/// description is tried, and then an exact ID text such as "42". With StopOnExact, an exact
	/// name or ID match drops earlier hits and is returned alone.
	/// </summary>
	public SearchIndex.SearchResult[] SearchFor(string S, bool IncludeTags = false, bool StopOnExact = false)
	{
		List<SearchIndex.SearchResult> list = new List<SearchIndex.SearchResult>();
		S = S.ToLower();
		foreach (SearchIndex.SearchResult searchResult in this.PossibleResults)
		{
			if (IncludeTags || !(searchResult.Desc == "Group"))
			{
				if (searchResult.Name.ToLower().Contains(S))
				{
					if (StopOnExact && searchResult.Name.ToLower() == S)
					{
						list.Clear();
						list.Add(searchResult);
						return list.ToArray();
					}
					list.Add(searchResult);
				}
				else
				{
					if (searchResult.Desc != null && searchResult.Desc.ToLower().Contains(S))
					{
						list.Add(searchResult);
					}
					if (searchResult.ID.ToString() == S)
					{
						if (StopOnExact)
						{
							list.Clear();
							list.Add(searchResult);
							return list.ToArray();
						}
						list.Add(searchResult);
					}
				}
			}
		}
		return list.ToArray();
	}

	public SearchIndex.SearchResult[] SearchForID(int ID)
	{
		List<SearchIndex.SearchResult> list = new List<SearchIndex.SearchResult>();
		foreach (SearchIndex.SearchResult searchResult in this.PossibleResults)
		{
			if (searchResult.ID == ID)
			{
				list.Add(searchResult);
			}
		}
		return list.ToArray();
	}

	public static SearchIndex.SearchResult[] Search(string S, bool IncludeTags = false, bool StopOnExact = false)
	{
		SearchIndex component = DataCore.GetCore().GetComponent<SearchIndex>();
		if (component == null)
		{
			// Null here means there is no index component, while an empty array means no matches.
			return null;
		}
		return component.SearchFor(S, IncludeTags, StopOnExact);
	}

	public static SearchIndex.SearchResult Search(int ARDIID)
	{
		SearchIndex component = DataCore.GetCore().GetComponent<SearchIndex>();
		if (component == null)
		{
			return null;
		}
		SearchIndex.SearchResult[] array = component.SearchForID(ARDIID);
		if (array.Length > 0)
		{
			// If several entries share the ID, the first in name order wins.
			return array[0];
		}
		return null;
	}

	public static void Refresh()
	{
		SearchIndex component = DataCore.GetCore().GetComponent<SearchIndex>();
		if (component == null)
		{
			return;
		}
		component.Reload();
	}

	public static SearchIndex.SearchResult[] SearchWithTags(string S)
	{
		SearchIndex component = DataCore.GetCore().GetComponent<SearchIndex>();
		if (component == null)
		{
			return null;
		}
		return component.SearchFor(S, true, false);
	}

	public SearchIndex.SearchResult[] PossibleResults;

	public class SearchResult
	{
		public SearchResult(string N, string D, GameObject O)
		{
			this.Name = N;
			this.Desc = D;
			this.GO = O;
		}

		public int ID;

		public string Name;

		public string Desc;

		public string Tag;

		public GameObject GO;
	}
}
