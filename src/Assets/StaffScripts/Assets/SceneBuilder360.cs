using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

namespace View360
{
    // Class for building the scene contained within the server data
    public class SceneBuilder360 : MonoBehaviour
    {
        // Holder for a scene's configuration data
        [Serializable]
	    public class SceneItem {
		    public string	Name;
		    public string	Imagefile;
		    public string	Scenefile;
		    public int		ARDIID;
	    }

        // Public flag set once the scenes have been built
        public bool SceneBuilt = false;

        // The listing of items and their data as perscribed by the configuration file
        public List<SceneItem> SceneList = new List<SceneItem>();

        // A method for fetching data from the server
        public void BuildScene()
        {
            ConnectionDetails.SetMessage("Downloading Scenes");
            ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();

            Debug.Log("Getting Scenes from 360/GetScenes?environment=" + ARDI.EnvironmentAsset);
            ARDI.CallAPI("360/GetScenes?environment="+ARDI.EnvironmentAsset, new ARDIServer.DataCallback(SceneDataArrived));
        }

        // A method for building the scenes with preset XML
        private XmlDocument Doc = new XmlDocument();
        public void BuildScene(XmlDocument BuildDoc)
        {
            if (BuildDoc == null) { BuildScene(); return; }   // no scene document: ask the server
            Doc = BuildDoc;
            SceneDataArrived(string.Empty);
        }

        // Callback when the server returns the scene data
        private void SceneDataArrived(string S)
        {
            // Parse the data
            if (!string.IsNullOrEmpty(S))
            {
                try
                {
                    Doc = new XmlDocument();
                    Doc.LoadXml(S);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to load XML due to parser errror - " + e.Message);
                    return;
                }
            }

            // And then use it
            try
            {
                Debug.Log("Loading 360 Scenes...");
                XmlNodeList Nodes = Doc.GetElementsByTagName("threesixty");   // The scene points
                foreach (XmlNode Node in Nodes)
			    {
                    // Create my instance
                    GameObject New360 = Instantiate(ThreeSixtyPrefab);
                    SceneSet = New360.GetComponent<Scene360>();

                    // Append a new scene object to hold the data
                    Scene360.Scene EnvironmentObject = new Scene360.Scene();

                    // Get my values and uses for the current node
                    foreach (XmlNode Child in Node.ChildNodes)
                    {
                        // Get the name
                        if (Child.Name == "name")
                        {
                            EnvironmentObject.Name = Child.InnerText;
                            Debug.Log("  Found Scene: " + Child.InnerText);
                        }
                        // Here is the big data string !
                        if (Child.Name == "p2vr")
                        {
                            EnvironmentObject.SceneName = Child.InnerText;
                        }
                        // And this image, which in the current version MUST be equal in size and aspect ratio to the dimensions of the P2VR file.
                        if (Child.Name == "image")
                        {
                            EnvironmentObject.TextureName = Child.InnerText;
                        }
                        // Get ARDI Id
                        if (Child.Name == "id")
                        {
                            EnvironmentObject.ARDIID = int.Parse(Child.InnerText);
                        }
                        // The position described here is the same format as otherwise
                        if (Child.Name == "position")
                        {
                            Vector3 Param = ScriptStep.ParsePosition(Child.InnerText);
                            EnvironmentObject.Position = EnvironmentConstraints.ARDIToUnity(Param);

                            // Assumed, no orientation
                            New360.transform.position = EnvironmentObject.Position;
                            New360.transform.localScale = new Vector3(SceneSet.MinimumDistance, SceneSet.MinimumDistance, SceneSet.MinimumDistance); // ergo this
                            New360.transform.localRotation = Quaternion.identity;       // ergo this
                        }
                    }

                    // Povide as a point of origin
                    EnvironmentObject.Point = New360;

                    // Assign my ID and set it live
                    SceneSet.currentScene = EnvironmentObject;
                    SceneSet.gameObject.SetActive(true);
                    SceneSet.name = "360 " + EnvironmentObject.Name;

                    // Parent this object to its source thing
                    // so the object is where the 3D asset is loaded and not at the "World" folder
                    GameObject AssetObj = OptimisedEnvBuild.Bob.GetObjectByARDIID(EnvironmentObject.ARDIID);
                    SceneSet.transform.SetParent(AssetObj.transform, false);
                    AssetObj.transform.localScale = Vector3.one;

                    //Remove the colliders to allow the 360 image to be visible
                    Collider colider = null;
                    colider = AssetObj.GetComponent<Collider>();
                    UnityEngine.Object.Destroy(colider);
                    
                    // Reset the point of view
                    New360.transform.localPosition = Vector3.zero;
                    New360.transform.localScale = new Vector3(SceneSet.MinimumDistance, SceneSet.MinimumDistance, SceneSet.MinimumDistance); // ergo this
                    New360.transform.localRotation = Quaternion.identity;       // ergo this

                    // Save the assets in the level manager
                    LevelUI.Instance.AddAssetToLevel(AssetObj, "Photo", false);
                }

                // Possible synchronous relay now
                SceneBuilt = true;
            }
            catch (Exception handler)
            {
                Debug.Log(handler.Message);
            }
            ConnectionDetails.SetMessage(string.Empty);
        }

        // Other Dependencies
        public GameObject ThreeSixtyPrefab;

        // Local Vars
        public Scene360 SceneSet;

        // Create a new scene based on parameters
        public static void CreateTemporaryScene(Vector3 Position, string TexturePath, float Angle, float Transp)
        {
            SceneBuilder360 Scene = DataCore.GetCore().GetComponent<SceneBuilder360>();
            Scene.CreateScene(Position, TexturePath, Angle, Transp);
        }

        // Create Scene Impl
        public void CreateScene(Vector3 Position, string TexturePath, float Angle, float Transp)
        {
            GameObject New360 = Instantiate(ThreeSixtyPrefab);
            SceneSet = New360.GetComponent<Scene360>();

            Scene360.Scene EnvironmentObject = new Scene360.Scene();
            EnvironmentObject.Name = "Temporary";
            EnvironmentObject.Position = Position;
            EnvironmentObject.TextureName = TexturePath;
            EnvironmentObject.Point = New360;

            SceneSet.currentScene = EnvironmentObject;
            SceneSet.gameObject.SetActive(true);
            SceneSet.name = "360 " + EnvironmentObject.Name;

            New360.transform.position = Position;
            New360.transform.localScale = new Vector3(SceneSet.MinimumDistance, SceneSet.MinimumDistance, SceneSet.MinimumDistance);
            New360.transform.localRotation = Quaternion.Euler(0f, Angle, 0f);

            // Now if where loading a 360 panorama dinamically, is easier to put it under the dinamic object folder to control the length of the visualization
            GameObject go = GameObject.Find("Dynamic Object Base");
            if (go != null)
                New360.transform.SetParent(go.transform);

            // This will self-destruct when out of context
            SceneSet.SelfDestruct = true;
        }
    }
}
