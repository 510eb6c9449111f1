/*
 * Taps this object into a superpipe's tree of elements: it finds the parent-to-child segment
 * nearest its own position, splits that segment with a new tapping-point element, and hangs an
 * element on this object beneath the tap. Update starts the tap once Active is set and the pipe is
 * enabled, and calls Remove and clears both flags when Active is cleared or the pipe is disabled;
 * CreateLink starts it at once. ClosestDistance, ClosestPoint, ClosestA and ClosestB are scratch
 * state filled by GetClosestLine and read by AddPoint.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PipeSystem
{
    public class PipeSystem_SuperpipeLink : MonoBehaviour
    {
        public PipeSystem_Superpipe Pipe;
        public bool Active = false;
        public GameObject PropertySource;
        private GameObject Indicator;
        private bool WasActive = false;

        [HideInInspector]
        public PipeSystem_SuperpipeElement Element;
        private Vector3 ClosestPoint;
        private PipeSystem_SuperpipeElement ClosestA;
        private PipeSystem_SuperpipeElement ClosestB;
        private PipeSystem_SuperpipeElement TapPoint;
        public float ScaleMult = 1.0f;
        public float Amount = 1.0f;
        public bool RightAngles = true;

        private string BoundTo = string.Empty;

        // Use this for initialization
        void Start()
        {
        }

        /// <summary>
        /// Sentinel meaning no segment was found; a segment 9999 or more away also counts as none.
        /// </summary>
        float ClosestDistance = 9999.0f;

        // Update is called once per frame
        void Update()
        {
            // WasActive records that AddPoint ran, so the tap is added once; while the pipe is
            // disabled, activation waits and is retried each frame.
            if (!WasActive)
            {
                if (Active)
                {
                    if (Pipe.enabled)
                    {
                        AddPoint();
                        WasActive = Active;
                    }
                }
            }
            else if (WasActive && !Active || (Active && !Pipe.enabled))
            {
                Remove();
                WasActive = Active = false;
            }

            // BoundTo holds the unqualified name, so this compares equal once UpdateBindings has
            // run for the current ActivePropertyName.
            if (Active && BoundTo != Pipe.ActivePropertyName)
                UpdateBindings();
        }

        public void UpdateBindings()
        {
            if(Pipe.ActivePropertyName == string.Empty)
                return;;
            
            string PropertyName = Pipe.ActivePropertyName;
            if(PropertySource != null)
                PropertyName = PropertySource.name +"."+ PropertyName;
            BoundTo = Pipe.ActivePropertyName;
            
            PropertyUpdated();
        }

        public void CreateLink()
        {
            // Setting WasActive here stops Update from adding a second tap; unlike Update, this
            // does not wait for the pipe to be enabled.
            if (!WasActive)
            {
                Active = true;
                WasActive = true;
                AddPoint();
            }
        }

        void AddPoint()
        {
            //1 find the closest line
            ClosestDistance = 9999.0f;
            GetClosestLine(Pipe.SuperBaseElement);
            if (ClosestDistance == 9999.0f)
                return;
            //2 add the point

            GameObject GM = new GameObject();
            GM.transform.position = ClosestPoint;
            GM.name = this.gameObject.name + " Tapping Point";


            PipeSystem_SuperpipeElement E = GM.AddComponent<PipeSystem_SuperpipeElement>();
            E.Children = new List<GameObject>();
            // Example: if A's children are [B, C], afterwards A has [E, C] and E has [B, this
            // object], so A to E to B still follows the old segment.
            E.Children.Add(ClosestB.gameObject);
            TapPoint = E;

            for (int i = 0; i < ClosestA.Children.Count; i++)
            {
                if (ClosestA.Children[i] == ClosestB.gameObject)
                {
                    ClosestA.Children[i] = E.gameObject;   // the tapping point sits between A and B, as SuperpipeLink splits its line
                }
            }

            PipeSystem_SuperpipeElement E2 = this.gameObject.AddComponent<PipeSystem_SuperpipeElement>();
            E.Children.Add(E2.gameObject);
            Element = E2;
            // Flags the pipe once its element tree has been rewired.
            Pipe.UpdateNeeded = true;

            if (Pipe.TerminationPoint != null)
            {
                MeshFilter MF = GetComponent<MeshFilter>();
                if (MF == null)
                    MF = this.gameObject.AddComponent<MeshFilter>();

                MF.sharedMesh = Pipe.TerminationPoint;

                MeshRenderer MR = GetComponent<MeshRenderer>();
                if (MR == null)
                    MR = this.gameObject.AddComponent<MeshRenderer>();

                MR.material = Pipe.GetComponent<Renderer>().material;

                // Scales the end cap uniformly, e.g. ScaleMult 1.5 gives 0.3 on each axis.
                this.transform.localScale = new Vector3(0.2f * ScaleMult, 0.2f * ScaleMult, 0.2f * ScaleMult);
            }
        }

       public void Remove()
        {
        }

        /// <summary>
        /// Depth-first walk over every parent-to-child edge below E, keeping the nearest in the
        /// scratch fields; only a strictly smaller distance replaces it, so on a tie the first edge
        /// visited wins.
        /// </summary>
        void GetClosestLine(PipeSystem_SuperpipeElement E)
        {
            if (E.Children == null)
                return;

            for (int i = 0; i < E.Children.Count; i++)
            {
                Vector3 LinePoint = GetClosestPoint(E.transform.position, E.Children[i].transform.position, this.transform.position);
                Vector3 Dist = LinePoint - this.transform.position;
                if (Dist.magnitude < ClosestDistance)
                {
                    ClosestDistance = Dist.magnitude;
                    ClosestPoint = LinePoint;
                    ClosestA = E;
                    ClosestB = E.Children[i].GetComponent<PipeSystem_SuperpipeElement>();
                }

                if (E.Children != null)
                    GetClosestLine(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>());
            }
        }

        Vector3 GetClosestPoint(Vector3 A, Vector3 B, Vector3 P)
        {

            Vector3 AB = B - A;
            Vector3 AP = P - A;

            // T is the projection of P onto AB as a fraction of its length, clamped to [0,1] so
            // the point stays on the segment; e.g. A=(0,0,0), B=(10,0,0), P=(4,3,0) gives T=0.4
            // and (4,0,0). A zero-length segment yields NaN, which never passes the distance test.
            float T = Vector3.Dot(AB, AP) / (AB.magnitude * AB.magnitude);
            if (T < 0.0f)
                T = 0;
            if (T > 1.0f)
                T = 1;

            return A + T * AB;
        }

        public void PropertyUpdated()
        {
        }

        void Able(GameObject G, bool Active)
        {
            // Sets G and each descendant; OnEnable and OnDisable use it to show or hide Indicator
            // along with this component.
            G.active = Active;
            for (int i = 0; i < G.transform.childCount; i++)
                Able(G.transform.GetChild(i).gameObject, Active);
        }

        void OnEnable()
        {
            if(Indicator != null)
                Able(Indicator, true);
        }

        void OnDisable()
        {
            if (Indicator != null)
                Able(Indicator, false);
        }
    }
}
