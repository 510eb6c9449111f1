/*
 * Script step that attaches a TextureMove component to the named object and fills it from string
 * fields parsed when the step begins. Nothing is added when BoolActive(loop) is false or the
 * target is not found. Finished is called in every case.
 */
using UnityEngine;

public class scripttexturemove : ScriptStep {

    GameObject theObject;
    public string speed = "1";
    public string direction = "1,0";
    public string name = "_MainTex";
    public string loop = "true";
    public string Target = string.Empty;
    

    public scripttexturemove()
	{}
	
	public override void Begin() {

        Debug.Log("Adding Texture Move Component");

        if (BoolActive(loop))
        {
            theObject = VEAssetHierarchy.Find(Target,null);
            if (theObject != null)
            {

                Debug.Log("Target Object Found " + theObject.name +" adding it");

                // AddComponent adds a new TextureMove each time the step runs, even if the object
                // already has one.
                TextureMove tMove = theObject.AddComponent<TextureMove>();

                tMove.speed = float.Parse(speed);
                // The direction string needs at least two comma-separated numbers: "1,0" gives x =
                // 1 and y = 0, and any further parts are ignored.
                string[] dir = direction.Split(',');
                tMove.direction.x = float.Parse(dir[0]);
                tMove.direction.y = float.Parse(dir[1]);
                tMove.texname = name;
               
            }
          
        
        }
        Finished();
    }

}
