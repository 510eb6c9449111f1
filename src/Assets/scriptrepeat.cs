/*
 * A script step that finishes at once on Begin without doing any work.
 */
using UnityEngine;

public class repeat : ScriptStep
{
    public override void Begin()
    {
        Finished();
    }
}
