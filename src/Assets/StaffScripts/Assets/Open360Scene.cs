using UnityEngine;

namespace View360
{
    // Takes the viewer into a 360 scene built by SceneBuilder360: the one named SceneName, or the first.
    public class Open360Scene : MonoBehaviour
    {
        public string SceneName = string.Empty;

        public void OpenScene()
        {
            Scene360 Found = null;
            foreach (Scene360 S in FindObjectsOfType<Scene360>())
            {
                if (S.currentScene == null)
                    continue;
                if (string.IsNullOrEmpty(SceneName) || S.currentScene.Name == SceneName)
                {
                    Found = S;
                    break;
                }
            }

            if (Found == null)
            {
                Debug.LogWarning("No 360 scene to open" + (string.IsNullOrEmpty(SceneName) ? string.Empty : ": " + SceneName));
                return;
            }

            Debug.Log("Opening 360 scene " + Found.currentScene.Name);

            // Through a viewpoint when the orbital camera rig is there (Escape returns), else move the camera
            Transform Rig = Camera.main.transform.parent;
            if (Rig != null && Rig.GetComponent<OrbitalCamera>() != null)
            {
                PointOfInterest P = Found.GetComponent<PointOfInterest>();
                if (P == null)
                    P = Found.gameObject.AddComponent<PointOfInterest>();
                P.Activate();
            }
            else
            {
                Camera.main.transform.position = Found.transform.position;
            }
        }
    }
}
