/*
 * Joins the text into one line, splits it on spaces and rebuilds it greedily, breaking before any
 * word that would push the line past MaxLineLength. Old line breaks and runs of spaces are lost.
 */
using UnityEngine;
using System.Text;

// Word-wraps the text of a TextMesh to at most MaxLineLength characters a line.
public class WrapTextMesh : MonoBehaviour
{
    public int MaxLineLength = 40;

    public void RefitText()
    {
        TextMesh TM = GetComponent<TextMesh>();
        if (TM == null || TM.text == null)
            return;

        string[] Words = TM.text.Replace("\r", string.Empty).Replace('\n', ' ').Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        StringBuilder Result = new StringBuilder();
        int LineLength = 0;
        foreach (string W in Words)
        {
            // A break is never put before a line's first word, so a word longer than MaxLineLength
            // gets a line of its own.
            if (LineLength > 0 && LineLength + 1 + W.Length > MaxLineLength)
            {
                Result.Append('\n');
                LineLength = 0;
            }
            else if (LineLength > 0)
            {
                Result.Append(' ');
                LineLength++;
            }
            Result.Append(W);
            LineLength += W.Length;
        }
        TM.text = Result.ToString();
    }
}
