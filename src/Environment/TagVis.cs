/*
 * Pairs a tag with the way tagged objects are displayed.
 */
using UnityEngine;

public class TagVis 
{

	public enum VisMode
    {
        shown,
        highlighted,
        faded,
        disabled
    }

    public string Tag;
    public VisMode Mode = VisMode.highlighted;    
}
