/*
 * Runs a multiple-choice test through a shared popup. BeginTest calls Begin, which resets the
 * score, optionally shuffles, and shows the first question. Each answer click returns to
 * AnswerHandler, which scores it, may store the chosen text in the active script's Properties, and
 * then shows the next question or the finish popup. Static entry points go through Instance, so
 * Start must run first, and SetActiveScript must come before any answer whose QuestionIndex is not
 * "NULL".
 */
using UnityEngine;
using System.Collections.Generic;


public class Questionnaire : MonoBehaviour {

public GameObject Canvas;		// Parent (Not sure this is necessary)
public PopupChoice Popup;		// Handler for Popup Selection.

public  string QuestionTitle;
public static bool ShuffleQuestions=false;
public static bool ShuffleAnswers=false;

public int CorrectAnswers=0;
public int TotalAnswers=0;
public int CurrentQuestion=0;

[System.Serializable]
 public class Question
	{
	public string QuestionTitle;
	public List<string> Answers;
	public int CorrectAnswer;
	public Texture2D image;
/// <summary>
/// Key under which the chosen answer text is stored; the literal "NULL" skips storing. Questions
/// added through AddQ default to "NULL", while ones built in the inspector default to "0".
/// </summary>
public string QuestionIndex="0";
	};
public List<Question> Questions;

public GameObject AnswerButton;

/// <summary>
/// Set in Start, so the static helpers below only work after this component has started.
/// </summary>
public static Questionnaire Instance;

public string FinishString="Congratulations. You have completed the Test.";

ScriptSystem2 ActiveScript;

void Start()
{
Instance=this;
}

public static void SetActiveScript(ScriptSystem2 Scr)
{
Instance.ActiveScript=Scr;
}

void Update()
{

}

public void AnswerHandler(int num,string code)
{
	// num is the index of the clicked popup item, compared directly with the stored correct
	// position.
	if (num==Questions[CurrentQuestion].CorrectAnswer) 
	{
		Debug.Log("Correct!");
		CorrectAnswers++;
	}
	else Debug.Log("Incorrect!");

if (Questions[CurrentQuestion].QuestionIndex!="NULL") 
	{
	ActiveScript.Properties.Add(
	 Questions[CurrentQuestion].QuestionIndex,
	 Questions[CurrentQuestion].Answers[num]);
	}

	CurrentQuestion++;

	if (CurrentQuestion<Questions.Count)
	{
		LoadQuestion(Questions[CurrentQuestion]);
	}
	else if (ShowScore)
	{
		Debug.Log("Questionaire complete, you scored "+CorrectAnswers+" out of "+TotalAnswers);

	Popup.gameObject.SetActive(true);
	Popup.Items=new List<string>();
	Popup.Items.Add("Ok");
	Popup.ClickHandler=FinishHandler;
	Popup.PopupAt(400,600,PopupChoice.AppearOnSide.left,  Canvas, FinishString+"\nYou scored "+CorrectAnswers+" out of "+TotalAnswers,null);
	}
	else
	{
	// Without the score popup the test ends here; with it, FinishHandler clears Running once Ok is
	// clicked.
	Running=false;
	}
}

public void FinishHandler(int num,string code)
{
Running=false;
}


public static void BeginTest()
{
Instance.Begin();
}

public void Begin()
{
	if (Questions.Count<=0) 
	{
		Debug.Log("Error: No Questions Loaded");
		return;
	}
	Running=true;
	CurrentQuestion=0;
	CorrectAnswers=0;
	// Fixed at the question count, so the final message reads, for example, 3 out of 5.
	TotalAnswers=Questions.Count;

if (ShuffleQuestions)
{
// Seeds from whole seconds since startup. Answers are shuffled below only when question shuffling
// is also on.
Random.InitState((int)Time.time);
// Shuffle empties the list it is given, so the result must be assigned back.
Questions=Shuffle(Questions);

if (ShuffleAnswers)
{
foreach(Question Q in Questions) 
	{
	ShuffleAnswer(Q);
	}
}
}
	
	
	LoadQuestion(Questions[0]);
}

public void LoadQuestion(Question Q)
{
Popup.gameObject.SetActive(true);
	Popup.Items=Q.Answers;
	Popup.ClickHandler=AnswerHandler;
	Popup.PopupAt(400,600,PopupChoice.AppearOnSide.left,  Canvas, Q.QuestionTitle,Q.image);
}

public List<Question> Shuffle(List<Question> Pile)
{
List<Question> OutputPile=new List<Question>();

// Each pass moves one random remaining item to the output, which leaves the caller's list empty.
while (Pile.Count>0)
{
int TargetCard=UnityEngine.Random.Range(0,Pile.Count);
if (TargetCard==Pile.Count) TargetCard--;

Question C=Pile[TargetCard];
OutputPile.Add(C);
Pile.Remove(C);
}
return OutputPile;
}

public void ShuffleAnswer(Question Q)
{
List<string> OutputPile=new List<string>();

// Tracks the correct answer by its text. CorrectAnswer becomes its position in the new order when
// that text is drawn; if two answers share that text, the later drawn copy wins.
string Correct=Q.Answers[Q.CorrectAnswer];

while (Q.Answers.Count>0)
{
int TargetCard=UnityEngine.Random.Range(0,Q.Answers.Count);
if (TargetCard==Q.Answers.Count) TargetCard--;

string C=Q.Answers[TargetCard];
	if (Correct==C) Q.CorrectAnswer=OutputPile.Count;

OutputPile.Add(C);
Q.Answers.Remove(C);
}

Q.Answers=OutputPile;
}


/// <summary>
/// Index-based variant that returns a new list and reports the correct answer's new position
/// through newCorrectAnswer.
/// </summary>
public List<string> ShuffleAnswer(List<string> Pile,int CorrectAnswer,out int newCorrectAnswer)
{
newCorrectAnswer=0;

List<string> OutputPile=new List<string>();

while (Pile.Count>0)
{
int TargetCard=UnityEngine.Random.Range(0,Pile.Count);
if (TargetCard==Pile.Count) TargetCard--;

string C=Pile[TargetCard];

	// CorrectAnswer follows the correct item's current index as items are removed. For Pile
	// [A,B,C] with correct 2: drawing 0 (A) shifts it to 1; drawing 1 (C) then matches, giving
	// newCorrectAnswer 1.
	if (TargetCard==CorrectAnswer) 
	{
	newCorrectAnswer=OutputPile.Count;
	CorrectAnswer=-1;
	}
	else if (TargetCard<CorrectAnswer) CorrectAnswer--;

OutputPile.Add(C);
Pile.Remove(C);
}

return OutputPile;
}

public static void ClearQuestions()
{
Instance.Questions.Clear();
}

/// <summary>
/// Index defaults to "NULL", so these questions record nothing in the script's Properties.
/// </summary>
public static void AddQuestion(string Q,string []Answers,int Correct,string Index="NULL")
{
	Instance.AddQ(Q,Answers,Correct,Index);
}


public static void AddQuestion(string Q,string []Answers,int Correct,Texture2D Image,string Index="NULL")
{
	Instance.AddQ(Q,Answers,Correct,Image,Index);
}

public void AddQ(string Q,string []Answers,int Correct,Texture2D Image,string Index="NULL")
{
	Question Qn=new Question();
	Qn.QuestionTitle=Q;
	Qn.CorrectAnswer=Correct;
	Qn.Answers=new List<string>();
	Qn.QuestionIndex=Index;

	foreach(string A in Answers) Qn.Answers.Add(A);
	Qn.image=Image;
	
	Questions.Add(Qn);
}

public void AddQ(string Q,string []Answers,int Correct,string Index="NULL")
{
	Question Qn=new Question();
	Qn.QuestionTitle=Q;
	Qn.CorrectAnswer=Correct;
	Qn.Answers=new List<string>();
	Qn.QuestionIndex=Index;
	foreach(string A in Answers) Qn.Answers.Add(A);
	Questions.Add(Qn);
}


private void CancelActiveScript()
{
	if (ActiveScript!=null) 
	{
		ActiveScript.Stop();
	}
	ActiveScript=null;
}

/// <summary>
/// True from Begin until the last answer (without ShowScore) or until the finish popup is
/// dismissed.
/// </summary>
public static bool Running=false;
public static bool ShowScore=false;
};
