/*
 * Starts the questionnaire for the parent script, copies the three string flags into
 * Questionnaire, and begins the test. It then polls each frame and finishes once
 * Questionnaire.Running is false.
 */
using UnityEngine;

using static ScriptSystem2;

public class scriptstartquestionnaire : ScriptStep
{
	public string ShuffleQuestions = "False";
	public string ShuffleAnswers = "False";
	public string ShowScore = "False";
	
	public override void Begin() 
	{
		base.Begin ();

		// Blocking keeps the script waiting on this step until OnUpdate calls Finished.
		this.State = StepStyle.blocking;
		Debug.Log ("Starting Questionnaire");
		
		Questionnaire.SetActiveScript (Parent);

		if( ParseBool( ShuffleQuestions ) )
			Questionnaire.ShuffleQuestions = true;
		else
			Questionnaire.ShuffleQuestions = false;
		
		if( ParseBool( ShuffleAnswers ) )
			Questionnaire.ShuffleAnswers = true;
		else
			Questionnaire.ShuffleAnswers = false;

		if( ParseBool (ShowScore) )
			Questionnaire.ShowScore = true;
		else
			Questionnaire.ShowScore = false;

		Questionnaire.BeginTest ();
	}
	
	public override void OnUpdate()
	{
			base.OnUpdate ();
			
			// Polled every frame; the questionnaire ending is the only way this step completes.
			if(!Questionnaire.Running)
			{
					Debug.Log ("Stopping Questionnaire");

					Finished ();
			}
	}

}
