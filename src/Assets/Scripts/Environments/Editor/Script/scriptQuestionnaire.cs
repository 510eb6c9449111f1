/*
 * Script steps that build a questionnaire: one adds a question, either immediately or after an
 * image resource downloads, and the other clears all questions and finishes at once.
 */
using UnityEngine;
using System;

using static ScriptSystem2;

public class scriptaddquestion : ScriptStep 
{
    public string Question = string.Empty;
    public string Answers = string.Empty;
    public string CorrectAnswer = "0";
    public string Index = "NULL";
    public string Image;

	int CorrectAnswerNum;

	ScriptResource TextureResource;

	Material mat;

    public override void Begin() 
	{
		base.Begin ();

		// Without an image the question is added and the step finishes inside Begin; with one, the
		// texture is requested here and OnUpdate finishes the step later.
		if (Image != null) 
		{
				Debug.Log ("Image found, trying to add it");
				// TryParse leaves CorrectAnswerNum at 0 when CorrectAnswer is not a number,
				// whereas the Parse call below throws in that case.
				int.TryParse (CorrectAnswer, out CorrectAnswerNum);
				TextureResource = Parent.GetExternalResource (Image);
		}
		else
		{
				// Answers are split on commas without trimming, so "Yes,No" gives two answers.
				string[] AnswerList = Answers.Split (',');
				CorrectAnswerNum = int.Parse (CorrectAnswer);

				Questionnaire.AddQuestion (Question, AnswerList, CorrectAnswerNum, Index);
				Finished ();
		}
    }

	public override void OnUpdate()
	{
			// Any state other than success keeps the step waiting until a later update.
			if (TextureResource.State == ScriptResource.DownloadState.success) 
			{
					Debug.Log ("Succeeded in finding image");
					Texture2D Temp = new Texture2D (TextureResource.Content.texture.width, TextureResource.Content.texture.height);
					
					TextureResource.Content.LoadImageIntoTexture (Temp);
					string[] AnswerList = Answers.Split (',');
					Questionnaire.AddQuestion (Question, AnswerList, CorrectAnswerNum, Temp, Index);

					Finished ();
			}
	}
}

public class scriptclearquestions : ScriptStep
{
	public override void Begin() 
	{
		base.Begin ();
			
		Questionnaire.ClearQuestions ();
		Finished ();
	}

}
