using System;
using UnityEngine;

namespace View360
{
    // A 360 photo sphere (on the ThreeSixtyPrefab that SceneBuilder360 places at an asset or a script position).
    // The photo is fetched through the TextureHub and put on the sphere's renderers; the sphere is shown while
    // the viewer is inside it. A temporary scene (SelfDestruct) removes itself once the viewer has been in and left.
    public class Scene360 : MonoBehaviour
    {
        // Holder for one scene's data
        [Serializable]
        public class Scene
        {
            public string Name;
            public string SceneName;        // Pano2VR (p2vr) scene data
            public string TextureName;      // Server path of the photo
            public int ARDIID;
            public Vector3 Position;
            public GameObject Point;
        }

        // Radius of the sphere (its scale), and the distance at which the viewer is inside
        public float MinimumDistance = 10f;
        public Scene currentScene;
        public bool SelfDestruct = false;

        private TextureHub.Request Photo;
        private bool WasInside = false;

        void Start()
        {
            if (currentScene != null && !string.IsNullOrEmpty(currentScene.TextureName))
            {
                TextureHub Hub = DataCore.GetCore().GetComponent<TextureHub>();
                if (Hub != null)
                    Photo = Hub.GetTexture(currentScene.TextureName);
            }
        }

        void Update()
        {
            // Put the photo on once it has arrived
            if (Photo != null)
            {
                if (Photo.Texture.Loaded == TextureHub.TextureBank.TexStatus.loaded)
                {
                    foreach (Renderer R in GetComponentsInChildren<Renderer>())
                        R.material.mainTexture = Photo.Texture.Tex;
                    Photo = null;
                }
                else if (Photo.Texture.Loaded == TextureHub.TextureBank.TexStatus.failed)
                {
                    Debug.LogWarning("360 photo failed to load: " + currentScene.TextureName);
                    Photo = null;
                }
            }

            if (Camera.main == null)
                return;

            bool Inside = (Camera.main.transform.position - transform.position).magnitude < MinimumDistance;
            foreach (Renderer R in GetComponentsInChildren<Renderer>())
                R.enabled = Inside;

            if (SelfDestruct && WasInside && !Inside)
            {
                Destroy(gameObject);
                return;
            }
            WasInside = Inside;
        }
    }
}
