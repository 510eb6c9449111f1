/*
 * Downloads an environment model and one object model as OBJ text from the server named by the
 * ARDIServer component on DataCore's core. It builds both as GameObjects and hands the object to
 * DynamicObjectPlacement for positioning. Update waits until that server URL is available, then
 * starts both download coroutines once. The object coroutine holds off until the environment
 * exists, because the object is parented to it. OnGUI draws a progress box until LoadEnvironment
 * sets Complete.
 */
using UnityEngine;
using System.Collections;

public class EnvOnlyBuild : MonoBehaviour {

    GameObject Environment;
    public Material DrawnIn;
    public Material Asset;
    public LayerMask CollisionLayer;
    public int CollisionLayerNumber;
    public int ObjectCollisionLayer;

    string ServerName;

    int Levels = 1;

    bool Complete;
    
	int InitialTotal;

    bool Initialised;

    void Start()
    {
        Levels = 1;
    }

    IEnumerator RequestObjectModel(object[] para)
    {
        string ID = (string)para[0];

        Debug.Log("Requesting http://" + ServerName + "/api/getobjmodel.php?id=" + ID);

        WWW www = new WWW("http://" + ServerName + "/api/getobjmodel.php?id=" + ID);
        yield return www;

        // The two downloads can finish in either order, and LoadObject dereferences Environment,
        // so this waits one frame at a time until LoadEnvironment has set it.
        while (Environment == null)
            yield return null;

        LoadObject(www.text);
    }

    IEnumerator RequestEnvironmentModel(object[] para)
    {
        int ID = (int)para[0];

        WWW www = new WWW("http://" + ServerName + "/api/getenvmodel.php?id=" + ID);

        yield return www;

        LoadEnvironment(www.text);
    }

    void LoadEnvironment(string S)
    {
        Debug.Log("Loading Environment from OBJ Model File...");

        Debug.Log(S);

        Environment = OBJCreator.CreateFromText(S, "Environment", false);

        Environment.GetComponent<Renderer>().material = DrawnIn;

        Vector3 Offset = Environment.GetComponent<Renderer>().bounds.center;

        // Subtracting (10, 0, -10) moves the model 10 units toward -X and 10 toward +Z; it is then
        // turned -90 degrees about X.
        Environment.transform.position = Environment.transform.position - new Vector3(10, 0, -10);

        Environment.transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));


        // The collider shares the render mesh, so collisions follow the environment's exact shape
        // on the layer numbered CollisionLayerNumber.
        MeshCollider EnvMC = Environment.AddComponent<MeshCollider>();

        EnvMC.sharedMesh = Environment.GetComponent<MeshFilter>().sharedMesh;

        Environment.layer = CollisionLayerNumber;

		Complete = true;

    }

    void LoadObject(string S)
    {
		Debug.Log ("Loading Object from OBJ Model File...");

		Debug.Log (S);

		GameObject Asset_Mesh = OBJCreator.CreateFromText(S, "AssetInfo", false);

		Asset_Mesh.GetComponent<Renderer>().material = Asset;

        Vector3 vInstance = new Vector3(0, 0, 0);

        // The object is parented before its local position is set, so the zero offset is relative
        // to the environment. The rotation that follows is in world space, which cancels the
        // environment's -90 degree X turn for this object.
        Asset_Mesh.transform.parent = Environment.transform;
		Asset_Mesh.transform.localPosition = vInstance;

		Asset_Mesh.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));

		BoxCollider BC = Asset_Mesh.AddComponent<BoxCollider>();

        Asset_Mesh.layer = ObjectCollisionLayer;

        DynamicObjectPlacement DOP = gameObject.GetComponent<DynamicObjectPlacement>();

        DOP.StartPositioning(Asset_Mesh);
    }
    

    void OnGUI()
    {
        if (!Complete)
        {
            if (Levels == 0)
            {
                
                GUI.Box(new Rect(20, Screen.height / 2 - 30, Screen.width - (20 * 2), 60), "Downloading Details");
            }
            else
            {

                // Perc is the finished fraction: with Levels 2 of InitialTotal 8 it is 0.75. The
                // unlabelled box is then drawn at 75% of the full width, under the labelled
                // full-width box.
                float Perc = 1f - ((float)Levels / (float)InitialTotal);

                GUI.Box(new Rect(20, Screen.height / 2 - 30, (Screen.width - (20 * 2)) * Perc,  60), string.Empty);

                GUI.Box(new Rect(20, Screen.height / 2 - 30, Screen.width - (20 * 2) , 60), "Fetching Assets...");
            }
        }
    }

    void Update()
    {
        if (!Initialised)
        {
            // This runs every frame until the core carries an ARDIServer with a non-empty WebURL;
            // Initialised then stops any further requests.
            ARDIServer ARCC = DataCore.GetCore().GetComponent<ARDIServer>();

            if (ARCC == null)
            {
                return;
            }

            ServerName = ARCC.WebURL;

            if (ServerName != string.Empty)
            {
                Debug.Log("Using " + ServerName);
                Debug.Log("Initialised!");
                Initialised = true;


                object[] Params = new object[1];

                Params[0] = 1;

                // StartCoroutine runs the coroutine up to its first yield immediately. The
                // environment request therefore reads the integer 1 before the shared array is
                // overwritten with the string "1" for the object request.
                StartCoroutine(RequestEnvironmentModel(Params));

                Params[0] = "1";

                StartCoroutine(RequestObjectModel(Params));

                Debug.Log("Fetching!");
            }
        }
    }
}
