/*
 * Component holding an object's tags and its Immune flag, with tests for membership and overlap.
 */
using UnityEngine;

public class Tagged : MonoBehaviour {

    public string[] Tags;
    public bool Immune = false;

    public bool IsTagged(string S)
    {
        if (Tags != null)
        {
            foreach (string s in Tags)
            {
                if (S == s)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Counts how many of T's tags also appear here; the break counts each entry of T once, so T
    /// ["a","b","c"] against ["a","c"] gives 2.
    /// </summary>
    public int GetComparedStrength(Tagged T)
    {
        int i = 0;
        foreach (string Tag in T.Tags)
        {
            foreach (string s in Tags)
            {
                if (Tag == s)
                {
                    i++;
                    break;
                }
            }
        }
        return i;
    }
    /// <summary>
    /// True when every entry of T is found here, so this object may hold extra tags and still
    /// match.
    /// </summary>
    public bool IsIdentical(Tagged T)
    {
        int i = GetComparedStrength(T);
        if (i == T.Tags.Length)
        {
            return true;
        }
        return false;
    }

}
