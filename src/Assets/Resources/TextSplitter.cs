using UnityEngine;

public class TextSplitter : MonoBehaviour {

public static float TotalHeight;

/// <summary>
/// Wraps at spaces to fit Width, and sets TotalHeight as a side result.
/// </summary>
public static string Split(string Content,float Width,GUIStyle S)
{
Vector2 Dims=S.CalcSize(new GUIContent(Content));
if (Dims.x<Width)
{
	TotalHeight=S.CalcHeight(new GUIContent(Content),Width);
	return Content;
}

string []Words=Content.Split(' ');

int l=0;
string Output=string.Empty;

	for (int i=0;i<Words.Length;i++)
	{
	string NewWord=Output+" "+Words[i];
	if (i==0) NewWord=Words[i];
	
	Dims=S.CalcSize(new GUIContent(NewWord));

	if (Dims.x>Width)
	{	// Too long
		// Is this a single word?
		if (l==0) 
		{
		Output+=Words[i];
			l=1;// Ok, no adding of the d word. Just wrap and continue as if nothing happened.
		}
		else
			{
		l=1; // next go will be a 'too long'
		Output+="\n";
		Output+=Words[i];
			}
	}
	else
	{
		Output=NewWord; // Word is ok to go
		l++;
	}
				}
	// TotalHeight is shared and overwritten by every call.
	TotalHeight=S.CalcHeight(new GUIContent(Output),Width);
return Output;
}
}
