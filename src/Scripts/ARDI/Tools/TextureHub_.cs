/*
 * Caches textures by URL and downloads them in the background while limiting how many run at once.
 * GetTexture adds an unloaded entry per new URL and returns a Request that shares that entry.
 * Update then starts downloads for unloaded entries while currentDownloads stays below
 * SimDownloads. Each coroutine fetches with WWW and marks the shared entry loaded or failed, so
 * callers poll its status.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Collections.Generic;
using IEnumerator = System.Collections.IEnumerator;

using UnityEngine;
public class TextureHub : MonoBehaviour
{
	private int currentDownloads = 0;
	
	/// <summary>
	/// Set when an entry is added, so Update scans Bank only when there may be work.
	/// </summary>
	private bool Unloaded = false;
	
	public int SimDownloads = 2;
	
	public class Request {
		
		
		public Request(string N, TextureBank B)
		{
			Name = N;
			Texture = B;
			
		}
		public string Name;
		
		
		public TextureBank Texture;
		
	}

	public class TextureBank
	{
		
		public Texture2D Tex;
		
		public enum TexStatus {unloaded, loading, loaded, failed};
		
		public TexStatus Loaded;
		
	}
	
	private Dictionary<string, TextureBank> Bank = new Dictionary<string, TextureBank>();

	private IEnumerator GrabTexture(string UR)
	{
		
		string URL = UR;
		Debug.Log("Hub is loading texture " + URL);
		// Server-relative path: "/s/x/img.png" splits to "", "s", "x", "img.png"; the second
		// branch keeps parts from index 3, giving "/img.png" before WebURL is prepended.
		if(URL[0] == '/') //Local to us.
		{
			ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
			
			string[] Dirs = URL.Split('/');
			
			if(Dirs[0] == "s")
			{
				URL = string.Empty;
				for(int i = 2; i < Dirs.Length; i++)
				{
					URL+="/";
					URL+=Dirs[i];
				}
			}
			/// Dirs[0] is always blank, so this Dirs[0] blanking should not be needed...
			if(Dirs[0] == string.Empty && Dirs[1] == "s")
			{
				URL = string.Empty;
				for(int i = 3; i < Dirs.Length; i++)
				{
					URL+="/";
					URL+=Dirs[i];
				}
			}
			
			URL = Srv.WebURL + URL;
			
		}
		URL = "http://" + URL.Replace(" ", "+");
		
		Debug.Log("Requesting: " + URL);
		WWW Request = new WWW(URL);
		
		// Wait for download to complete
		yield return Request;
		
		// Results are keyed by the unresolved UR, because Bank stores that string.
		if (!string.IsNullOrEmpty(Request.error))
		{
			DownloadFailed(UR, Request.error);
		}
		else
		{
			DownloadSuccess(UR, Request.texture);
		}
		
	}
	
	public void CacheTexture(string URL)
	{
		GetTexture(URL);
	}
	
	public Request GetTexture(string URL)
	{
		// Repeat calls for one URL share a single TextureBank, so each texture downloads once.
		if(Bank.ContainsKey(URL))
		{
			return new Request(URL, Bank[URL]);
		}
		
		else
		{
			TextureBank B = new TextureBank();
			Bank.Add(URL, B);
			Unloaded = true;
			return new Request(URL, B);
		}
	}
	
	private void DownloadFailed(string Name, string Message)
	{
		Debug.LogWarning("Download Failed for " + Name + " - " + Message);
		try{
			Bank[Name].Loaded = TextureBank.TexStatus.failed;
		}catch(Exception E)
		{
			Debug.LogError(E.Message + " / " + E.StackTrace);
		}
		// Runs even if the lookup threw, so the download slot is freed.
		currentDownloads--;
	}
	private void DownloadSuccess(string Name, Texture T)
	{
		try{
			Bank[Name].Loaded = TextureBank.TexStatus.loaded;
			Bank[Name].Tex = (Texture2D)T;
		}catch(Exception E)
		{
			Debug.LogError(E.Message + " / " + E.StackTrace);
		}
		currentDownloads--;
	}
	
	private void LaunchDownload(string Name, TextureBank B)
	{
		currentDownloads++;
		// Marking it loading keeps later Update scans from relaunching it.
		B.Loaded = TextureBank.TexStatus.loading;
		StartCoroutine(GrabTexture(Name));
	}
	
	// Update is called once per frame
	void Update ()
	{
		
		if(Unloaded)
		{
			if(currentDownloads >= SimDownloads)
				return;
			if(currentDownloads < SimDownloads)
			{
				foreach(KeyValuePair<string, TextureBank> TBK in Bank)
				{
					if(TBK.Value.Loaded == TextureBank.TexStatus.unloaded)
					{
						LaunchDownload(TBK.Key, Bank[TBK.Key]);
						// Returns with Unloaded still set, so scanning resumes on a later frame
						// once a slot frees.
						if(currentDownloads >= SimDownloads)
							return;
					}
				}
			}
			Unloaded = false;
		}
	}
}
