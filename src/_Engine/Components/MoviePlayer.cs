/*
 * Loads a movie from StreamingAssets through WWW and adds an AudioSource for its sound. Once the
 * movie is ready, it plays both and fixes the capture frame rate at 30. OnGUI draws it full screen
 * and then tears everything down after playback ends.
 */
using UnityEngine;
using System.Collections;

public class MoviePlayer : MonoBehaviour
{
	public bool PlayIntro = true;
	private bool Started = false;
	public string DefaultMovie = "IxneViaIntro.ogv";
	private MovieTexture Tex;
	private AudioSource Src;
	void Start ()
	{
		if (PlayIntro) {
			Play (DefaultMovie);
		}
	}
	public void Play (string MovieName)
	{
		StartCoroutine (StartStream (MovieName));
	}
	
	IEnumerator StartStream (string File)
	{
		WWW Request = new WWW ("file://" + Application.streamingAssetsPath + "/" + File);
		Tex = Request.movie;
		Src = gameObject.AddComponent<AudioSource>();
		
		Src.clip = Tex.audioClip;
		while (!Tex.isReadyToPlay) {
			yield return 0;
		}
		Src.Play ();
		Time.captureFramerate = 30;
		Tex.Play ();
	}
	
	void OnGUI ()
	{
		if (Tex == null || !Tex.isPlaying) {
			// Started keeps teardown from running while the movie is still loading.
			if (Started) {
				Time.captureFramerate = 0;
				Destroy (this);
				Destroy (Src);
			}
			return;
		}
		if (!Started && Tex.isPlaying) {
			Started = true;
		}
		GUI.DrawTexture (new Rect (0, 0, Screen.width, Screen.height), Tex);
	}
}
