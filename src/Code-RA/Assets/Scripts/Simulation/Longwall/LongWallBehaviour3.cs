/*
 * Drives a chain of longwall supports from shared push values, advancing each support's transform
 * and placing its ram body, then turns each support's panline to follow the bend of the chain.
 * Start builds the chain through RelatedTo links, optionally locating each body through BasePath
 * and finding a child named Panline. Update guards against outside movement of the middle support,
 * resets once when the first push value appears, and moves supports that advanced. When any did, a
 * queue over the supports sets each panline's yaw from the positions of its neighbours.
 */
using System.Collections.Generic;

public class LongWallBehaviour3 : UnityEngine.MonoBehaviour {
    public float Deadband;
    public bool VirtualRelayBar;
    public int Duplicates;
    public string Relationship;
    public string RelativeBase;
    public string RelativeExtension;
    public int PressureDepth;
    private float CorrectionSpeed;
    public bool InvertAngle;
    public bool InvertedPush = true;
    public bool Correct = true;
    public float MaxStroke = 900f;
    public float SetThreshold = 200f;
    public int MinSnakeLength = 10;
    public float WorldMultiplier = 0.0001f;
    public float CorrectStartTiming = 1f;
    public float ConstraintAngle = 12f;
    public string BasePath = string.Empty;
    public bool AlternateMethod = true;
    public float MaxChainDifferential = 10f;
    public float DuplicateOffset = 10f;
    public float DistanceThreshold = 0.05f;
    public List<LongwallComponent> Components = new List<LongwallComponent>();
    private float m_MaxDifference = 100f;
    private float CorrectionTimer = -1f;
    private bool FirstApplication = true;
    /// <summary>
    /// Chain first, then Deadband is taken off MaxStroke before DistanceThreshold is derived: 900 /
    /// 10 × 0.0001 = 0.009 with no deadband.
    /// </summary>
    public void Start() {
        AddRelatedComponent(gameObject);
        if(Deadband != 0) {
            MaxStroke -= Deadband;
        }
        m_MaxDifference = MaxStroke / MinSnakeLength;
        DistanceThreshold = MaxStroke / MinSnakeLength * WorldMultiplier;
        Diagnostics();
    }
    /// <summary>
    /// Aligns every body with its current reading. Deadband is removed only for normal push; an
    /// inverted reading is capped at MaxStroke, so with MaxStroke 900 a reading of 300 gives push
    /// 600 and a body offset of 0.06 units along -forward.
    /// </summary>
    public void Reset() {
        UnityEngine.Debug.Log("Resetting Longwall Behaviour Due To Initialisation or Unexpected Mid-Support Movement");
        var lastPush = 0f;
        for (int n = Components.Count, i = 0; i < n; i++) {
            var component = Components[i];
            lastPush = component.PushAmount.AsFloat;
            if(!InvertedPush) {
                lastPush -= Deadband;
            } else {
                if(lastPush > MaxStroke) {
                    lastPush = MaxStroke;
                }
            }
            var push = lastPush;
            if(InvertedPush) {
                push = MaxStroke - lastPush;
            }
            var axis = component.T.forward;
            var movement = -axis * (WorldMultiplier * push);
            component.LastPushAmount = lastPush;
            // The body is returned to its recorded local position, shifted in world space, and its
            // parent's local position is restored to the value recorded at setup.
            component.Body.transform.localPosition = component.BasePosition;
            component.Body.transform.position += movement;
            component.Body.transform.parent.localPosition = component.RBLocalPos;
            component.LastPosition = component.T.position;
            component.RelayBar = lastPush;
            component.MovedLast = int.MaxValue;
        }
    }
    /// <summary>
    /// Depth-first search below T for the first transform named "Panline", checking each child
    /// before its descendants; returns null when none exists.
    /// </summary>
    UnityEngine.Transform GetPanline(UnityEngine.Transform T) {
        foreach (UnityEngine.Transform t in T) {
            if(t.gameObject.name == "Panline") {
                return t;
            }
            var nested = GetPanline(t);
            if(nested != null) {
                return nested;
            }
        }
        return null;
    }
    /// <summary>
    /// Builds a component for theObject and recurses into forward RelatedTo targets with a matching
    /// Relationship, so Components is in chain order. Only the push property is bound here.
    /// </summary>
    public void AddRelatedComponent(UnityEngine.GameObject theObject) {
        var component = new LongwallComponent();
        component.T = theObject.transform;
        if(RelativeExtension.Contains("/") || RelativeExtension.Contains(".")) {
            component.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativeExtension);
        } else {
            component.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "." + RelativeExtension);
        }
        // Default body is the first child of the push property's GameObject; a BasePath that
        // resolves replaces it.
        component.Body = component.PushAmount.gameObject.transform.GetChild(0).gameObject;
        // BasePath is walked one child name per '/' segment from theObject, e.g. "Base/Ram" finds
        // child Base and then its child Ram; if any segment has no match the walk stops and the
        // default body stays.
        if(BasePath != string.Empty) {
            var parts = BasePath.Split('/');
            var trans = theObject.transform;
            var tempList = new List<string>();
            foreach (var kk in parts) {
                tempList.Add(kk);
            }
            while (tempList.Count > 0) {
                var str = tempList[0];
                tempList.RemoveAt(0);
                var trans2 = trans;
                trans = null;
                foreach (UnityEngine.Transform t in trans2) {
                    if(t.gameObject.name == str) {
                        trans = t;
                        break;
                    }
                }
                if(trans == null) {
                    break;
                }
            }
            if(trans != null) {
                component.Body = trans.gameObject;
            }
        }
        // Rest positions of the body and its parent, and the panline's initial rotation, are
        // captured now so Reset and Update can rebuild placement from them every time.
        component.LastPosition = theObject.transform.position;
        component.BasePosition = component.Body.transform.localPosition;
        component.RBLocalPos = component.Body.transform.parent.localPosition;
        component.Panline = GetPanline(component.T);
        if(component.Panline != null) {
            component.InitialPanline = component.Panline.localRotation;
        }
        Components.Add(component);
        {
            var x = component.Body.GetComponent<UnityEngine.Rigidbody>();
            if(x == null) {
                x = component.Body.AddComponent<UnityEngine.Rigidbody>();
                x.isKinematic = true;
                x.useGravity = false;
                x.mass = 0;
            }
            {
                var related = theObject.GetComponents<RelatedTo>();
                foreach (var t in related) {
                    if(t.Forwards && t.Relationship == Relationship && t.Target != null) {
                        AddRelatedComponent(t.Target);
                    }
                }
            }
        }
    }
    public void Diagnostics() {
        var str = string.Empty;
        str = "Added longwall behaviour with " + Components.Count + " items. ";
        var sp1 = 0;
        var sp2 = 0;
        foreach (var component in Components) {
            if(component.PushAmount != null) {
                sp2++;
            }
            if(component.RoofPressure != null) {
                sp1++;
            }
        }
        str += sp1 + " bound to pressure, " + sp2 + " extensions found.";
        UnityEngine.Debug.LogError(str);
    }
    public class LongwallComponent {
        public UnityEngine.Transform T;
        public SharedProperty PushAmount;
        public SharedProperty RoofPressure;
        public UnityEngine.GameObject Body;
        public float LastPushAmount;
        public float RelayBar;
        public UnityEngine.Transform Panline;
        public UnityEngine.Vector3 LastPosition = UnityEngine.Vector3.zero;
        public UnityEngine.Vector3 BasePosition = UnityEngine.Vector3.zero;
        public UnityEngine.Vector3 RBLocalPos = UnityEngine.Vector3.zero;
        public UnityEngine.Vector3 RelayBarUnitSize = UnityEngine.Vector3.zero;
        public int MovedLast = int.MaxValue;
        public UnityEngine.Quaternion InitialPanline = UnityEngine.Quaternion.identity;
    }
    public void SetExtension(int index, float amount) {
        if(index < Components.Count) {
            Components[index].PushAmount.SetValue(amount);
            Components[index].PushAmount.ForceNotify();
        }
    }
    public void SetPressure(int index, float amount) {
        if(index < Components.Count) {
            Components[index].RoofPressure.SetValue(amount);
            Components[index].RoofPressure.ForceNotify();
        }
    }
    public int GetMaxComponents() {
        return Components.Count;
    }
    public void Update() {
        var num = Components.Count;
        var lastEPush = 0f;
        var delta = 0f;
        var anyMoved = false;
        // As in the other longwall behaviour, a moved middle support or an empty list returns
        // early, and the first real reading on component 0 triggers one Reset.
        var backStepB = num / 2;
        try {
            if(Components[backStepB].T.position != Components[backStepB].LastPosition) {
                UnityEngine.Debug.Log("Triggering Reset - Roof Supports Have Moved Unexpectedly!");
                Reset();
                return;
            }
        } catch {
            return;
        }
        if(!float.IsNaN(Components[0].PushAmount.AsFloat) && FirstApplication) {
            FirstApplication = false;
            Reset();
            return;
        }
        for (int i = 0; i < num; i++) {
            var component = Components[i];
            lastEPush = component.PushAmount.AsFloat;
            // NaN readings are treated as 0 before deadband and clamping, so a missing value reads
            // as no extension.
            if(float.IsNaN(lastEPush)) {
                lastEPush = 0;
            }
            if(!InvertedPush) {
                lastEPush -= Deadband;
            } else {
                if(lastEPush > MaxStroke) {
                    lastEPush = MaxStroke;
                }
            }
            if(lastEPush < 0) {
                lastEPush = 0;
            }
            delta = lastEPush - component.LastPushAmount;
            if(float.IsNaN(lastEPush)) {
                continue;
            }
            // With InvertedPush a falling reading advances the support: 500 to 400 gives delta
            // +100 and a forward move of 0.01 units. Advances here are applied regardless of roof
            // pressure.
            if(InvertedPush) {
                delta = -delta;
            }
            component.MovedLast = 0;
            if(delta != 0) {
                var push = lastEPush;
                if(InvertedPush) {
                    push = MaxStroke - push;
                }
                var axis = component.T.forward;
                var movement = -axis * (WorldMultiplier * push);
                // An advancing support marks itself and both neighbours int.MaxValue; since each
                // later support resets its own MovedLast to 0 when the loop reaches it, the mark
                // on i + 1 lasts only if i + 1 also advances.
                if(delta > 0) {
                    component.MovedLast = int.MaxValue;
                    if(i > 0) {
                        Components[i - 1].MovedLast = int.MaxValue;
                    }
                    if(i < num - 1) {
                        Components[i + 1].MovedLast = int.MaxValue;
                    }
                    Components[i].T.position += axis * (delta * WorldMultiplier);
                    Components[i].RelayBar += delta;
                    component.LastPosition = component.T.position;
                    anyMoved = true;
                } else {
                    Components[i].RelayBar += delta;
                }
                component.LastPushAmount = lastEPush;
                component.Body.transform.localPosition = component.BasePosition;
                component.Body.transform.position += movement;
                component.Body.transform.parent.localPosition = component.RBLocalPos;
            }
        }
        // Every support from 0 to Count - 2 is queued with its right-hand neighbour as reference;
        // propagation then only moves toward lower indices, re-queuing a left neighbour still
        // marked int.MaxValue.
        if(anyMoved) {
            var count = Components.Count;
            var toProcess = new List<ToProcessItem>();
            int n;
            for (n = 0; n < count; n++) {
                if(n > 0) {
                    toProcess.Add(new ToProcessItem(n, n - 1));
                }
            }
            var pl1 = UnityEngine.Vector3.zero;
            var pl2 = UnityEngine.Vector3.zero;
            var diff2 = 0f;
            var bendAngle = 0f;
            var constraint = ConstraintAngle;
            var appliedConstraint = false;
            while (toProcess.Count > 0) {
                appliedConstraint = false;
                var tp = toProcess[0];
                toProcess.RemoveAt(0);
                var toProcc = tp.ItemNo;
                var paramItem = tp.ItemFrom;
                var procCur = Components[toProcc];
                // Supports without a panline are skipped and do not propagate.
                if(procCur.Panline == null) {
                    continue;
                }
                // An end support mirrors its only neighbour through itself to make the missing
                // one, so an end is treated as a straight continuation.
                if(toProcc == 0) {
                    pl2 = Components[toProcc + 1].T.position;
                    pl1 = Components[toProcc].T.position - (Components[toProcc + 1].T.position - Components[toProcc].T.position);
                } else if(toProcc == count - 1) {
                    pl1 = Components[toProcc - 1].T.position;
                    pl2 = Components[toProcc].T.position + (Components[toProcc - 1].T.position - Components[toProcc].T.position);
                } else {
                    pl1 = Components[toProcc - 1].T.position;
                    pl2 = Components[toProcc + 1].T.position;
                }
                pl1 = Components[toProcc].T.position - pl1;
                pl1.Normalize();
                pl2 = Components[toProcc].T.position - pl2;
                pl2.Normalize();
                // pl1 and -pl2 both point along the chain, so bendAngle is 0 for three supports in
                // a straight line and grows with the kink. Their difference, flattened to the
                // horizontal, is the chain's local direction.
                bendAngle = UnityEngine.Vector3.Angle(pl1, -pl2);
                var dotC = pl1 - pl2;
                dotC.y = 0;
                dotC.Normalize();
                // diff2 is 90 minus the signed yaw from that direction to the support's forward
                // around its up axis; a support square to a straight chain gives 0 or 180
                // depending on sign, and InvertAngle adds 180.
                diff2 = 90 - UnityEngine.Vector3.SignedAngle(dotC, Components[toProcc].T.forward, Components[toProcc].T.up);
                if(InvertAngle) {
                    diff2 = 180 + diff2;
                }
                // A bend sharper than 1.5 × ConstraintAngle (18° by default) puts the panline back
                // to its initial rotation instead of following the chain.
                if(UnityEngine.Mathf.Abs(bendAngle) > constraint * 1.5f) {
                    appliedConstraint = true;
                }
                if(!appliedConstraint) {
                    // The yaw multiplies on the left, so it turns the initial local rotation about
                    // the parent's Y axis.
                    Components[toProcc].Panline.localRotation = UnityEngine.Quaternion.Euler(0, diff2, 0) * Components[toProcc].InitialPanline;
                } else {
                    Components[toProcc].Panline.localRotation = Components[toProcc].InitialPanline;
                }
                if(paramItem < toProcc) {
                    if(toProcc < count - 1) {
                        if(Components[toProcc + 1].MovedLast == int.MaxValue) {
                            toProcess.Add(new ToProcessItem(toProcc, toProcc + 1));
                        }
                    }
                } else {
                    if(toProcc > 0) {
                        if(Components[toProcc - 1].MovedLast == int.MaxValue) {
                            toProcess.Add(new ToProcessItem(toProcc, toProcc - 1));
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Queue entry: the constructor's first argument becomes ItemFrom, the reference support, and
    /// the second ItemNo, the support to process.
    /// </summary>
    private class ToProcessItem {
        public int ItemNo;
        public int ItemFrom;
        public bool Backwards;
        public ToProcessItem(int frm, int to, bool bw = false) {
            this.ItemFrom = frm;
            this.ItemNo = to;
            this.Backwards = bw;
        }
    }
}
