/*
 * A script step that holds a target name and a level name; Start and Update are empty.
 */
using UnityEngine;

public class scriptaddtolevel : ScriptStep {
    public string Target;
    public string LevelName;

    void Start() {
    }
    
    void Update() {
        
    }
}
