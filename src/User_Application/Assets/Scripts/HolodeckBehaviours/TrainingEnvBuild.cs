/*
 * Declares static settings for the whole environment and a set of private record classes whose
 * fields hold XML nodes, asset and binding data, cached models and queued updates for building the
 * scene. It also provides two helpers. GetEnvironmentObjectBounds combines the renderer bounds of
 * every entry in EnvironmentObjects into one box, and GetBaseTransform walks up from a transform
 * to its root.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using NSpeex;

/// <summary>
/// The main holodeck behaviour file for creating the tutoring enviroment from an XML file.
/// </summary>
public partial class TrainingEnvBuild : MonoBehaviour {
    // Structure Data Types
    [HideInInspector]
    public static bool                  InvertY         = false;
    /// <summary>
    /// These are static, so every TrainingEnvBuild instance shares one minimum corner and one size;
    /// both start at zero.
    /// </summary>
    public static Vector3               EnvBoundMin     = Vector3.zero;
    public static Vector3               EnvBoundSize    = Vector3.zero;
    private class PhysicalBinding {
        public string   Position;
        public string   Rotation;
        public string   Scale;
    }

    private class ObjectIndex {
        public int          ID;
        public GameObject   G;
        public bool         Bound;

        /// <summary>
        /// The constructor fills this from the object's transform, so it records where the object
        /// stood at that moment. Later moves of G do not change it.
        /// </summary>
        public Vector3      OriginalPosition = Vector3.zero;

        /// <summary>
        /// GO must not be null, because the constructor reads GO.transform.
        /// </summary>
        public ObjectIndex (int IDn, GameObject GO) {
            ID = IDn;
            G = GO;
            OriginalPosition = GO.transform.position;
        }
    }

    private class RelationInfo {
        public int      ID;
        public string   Name,
                        UpName,
                        DownName;
        public string   Passes;
        public string   TypeName;

        public bool     Energy;
        /// <summary>
        /// The default is red with zero alpha.
        /// </summary>
        public Color    Colour = new Color(1,0,0,0);

    }

    private class ModelCacheDetail {
        public GameObject   Model;
        public bool         WasBundle;

        /// <summary>
        /// The default of one on every axis means the cached model needs no scale correction.
        /// </summary>
        public Vector3      CompensatingScale = Vector3.one;

        public ModelCacheDetail (GameObject G, bool Bundle) {
            Model = G;
            WasBundle = Bundle;
        }
    }

    private class RescaleInfo {
        public GameObject   G;
        public Vector3      NewScale;

        public RescaleInfo (GameObject A, Vector3 V) {
            G = A;
            NewScale = V;
        }
    }

    private class ObjectDetail {
        /// <summary>
        /// Separates plain models, models loaded from asset bundles, and bound objects.
        /// </summary>
        public enum ObjectStyle { plain, assetbundle, bound }

        public string       Name;
        public int          ID;
        public int          ModelID;
        public GameObject   Temporary;
        public string       ERN;
        public ObjectStyle  Style;
        public XmlNode      Data;
    }
    
    private class BindingAssetProperty {
        public int      ID;
        public string   Value;
        public Vector2  Range;
        public string   Format;
        public string   Reference;
        public bool     Secondary;
    }
    
    private class BindingAssetDetail {
        public string                           Name;
        public string                           ERN;
        public int                              ID;
        public List<BindingAssetProperty>       Properties = new List<BindingAssetProperty>();
    }
    
    private class BindingProperty {
        public string       ModelProperty;
        public int          ARDIProperty,
                            ARDIAsset;
        public string       Format;
        public float        Min,
                            Max;
    }
    
    private class BindingInstructions {
        public int                      AssetID,
                                        BoundTo;
        public string                   SubComponent;
        public List<BindingProperty>    BP;
        public bool                     CopyIdentity;
    }
    
    private class ChildObjectInfo {
        public GameObject       G;
        public Vector3          Pos;
        public Quaternion       Rot;
        public Vector3          Scale;
        public int              Parent;
    }
    
    private class BehaviourDetails {
        public string                           Name;
        public int                              TargetAsset;
        public XmlNodeList                      ChildNodes;
        public Dictionary<string, string>       Properties = new Dictionary<string, string>();
    }
    
    private class PropertyInfo {
        public int      ID;
        public string   Name;
        public string   TypeName;
    }
    
    private class LoadingIcon {
        public TextureHub.Request   Req;
        public DisplayModeInfo      DMI;
        public int                  Index;

        /// <summary>
        /// The ref parameters are only read; the fields keep the values they had when the object
        /// was built.
        /// </summary>
        public LoadingIcon (ref DisplayModeInfo D, int i, ref TextureHub.Request R) {
            Req = R;
            Index = i;
            DMI = D;
        }
    }
    
    /// <summary>
    /// Lets Unity serialize instances, for example in a list set up in the Inspector.
    /// </summary>
    [Serializable]
    public class ImageLookup {
        public string           Lookup;
        public Texture2D        Image;
    }
    
    private class RelInfo {
        public int  from,
                    to,
                    type;
    }
    
    private class TextureDetail {
        public GameObject   Ob;
        public Color        Colour;
    }
    
    private class BURel {
        public string       Name = string.Empty;
        public GameObject   Obj;
        public bool         Upstream;
    }
    
    private class UpdateQueueItem {
        public GameObject           Asset;
        public int                  AssetID;

        public UpdateQueueItem (int aid, GameObject Obj) {
            AssetID = aid;
            Asset = Obj;
        }
    }
    // End of Data Structures

        

    /// <summary>
    /// Gets the bounds of the entire environment.
    /// </summary>
    /// <returns>The environment object bounds.</returns>
    public Bounds GetEnvironmentObjectBounds () {
        Bounds _bounds;
        // EnvironmentObjects needs at least one entry and each entry needs a MeshRenderer. An
        // empty list throws on index 0.
        Bounds _firstBounds = EnvironmentObjects[0].GetComponent<MeshRenderer>().bounds;
        // The box starts from the first object's own center and size rather than a default Bounds
        // at the origin. Otherwise the origin would be pulled in: objects spanning x from 5 to 7
        // would give 0 to 7.
        _bounds = new Bounds(_firstBounds.center, EnvironmentObjects[0].GetComponent<MeshRenderer>().bounds.size);

        // The loop starts at 1 because index 0 already seeded the box; each Encapsulate grows it
        // just enough to hold the next renderer's bounds.
        for (int i = 1; i < EnvironmentObjects.Count; i++) {
            _bounds.Encapsulate(EnvironmentObjects[i].GetComponent<MeshRenderer>().bounds);
        }
        return _bounds;
    }

	/// <summary>
	/// Gets the base transform.
	/// </summary>
	/// <returns>The topmost transform.</returns>
	/// <param name="t">The transform to work from.</param>
	public static Transform GetBaseTransform (Transform t) {
		// Follows parent links until none is left. A transform that has no parent is returned
		// unchanged.
		while (t.parent != null) {
			t = t.parent;
		}

		return t;
	}
}
