/*
 * Drives a chain of longwall roof supports from shared push and pressure values, moving each
 * support's transform and its ram body every frame. Start builds the chain by following RelatedTo
 * links from this object and records each support's bindings, the body to slide and its rest
 * position. Update guards against outside movement of the middle support and resets once when the
 * first push value appears. It then turns changes in each push reading into forward advances or
 * relay bar retraction. After any advance it pulls neighbouring supports back into line and
 * finally records each support's settled plane for the next frame's backtrack test.
 */
using System.Collections.Generic;

public class LongWallBehaviour2 : UnityEngine.MonoBehaviour {
    public float Deadband;
    public bool VirtualRelayBar;
    public bool AlternateMethod;
    public int Duplicates;
    public string Relationship;
    public string RelativePressure;
    public string RelativeExtension;
    public int PressureDepth;
    private float CorrectionSpeed;
    public bool InvertedPush = true;
    public float MaxStroke = 900f;
    public float SetThreshold = 200f;
    public int MinSnakeLength = 10;
    public float WorldMultiplier = 0.0001f;
    public float CorrectStartTiming = 1f;
    public float MaxChainDifferential = 10f;
    public float DuplicateOffset = 10f;
    public float DistanceThreshold = 0.05f;
    public List<LongwallComponent> Components = new List<LongwallComponent>();
    private float m_MaxDifference = 100f;
    private float CorrectionTimer = -1f;
    private bool FirstApplication = true;
    /// <summary>
    /// Order matters: the chain must exist before Diagnostics counts it, and MaxStroke loses
    /// Deadband before both limits are derived from it. With MaxStroke 900, no deadband,
    /// MinSnakeLength 10 and WorldMultiplier 0.0001, m_MaxDifference is 90 and DistanceThreshold
    /// becomes 0.009 world units, replacing the inspector value.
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
    /// Snaps every support's body to match its current push reading without moving the support
    /// itself, and re-baselines the tracking fields so the next Update sees no change. LastPosition
    /// is taken from the current transform so the middle-support check passes, and MovedLast is set
    /// to int.MaxValue, the 'advanced' mark.
    /// </summary>
    public void Reset() {
        UnityEngine.Debug.Log("Resetting Longwall Behaviour Due To Initialisation or Unexpected Mid-Support Movement");
        var lastPush = 0f;
        for (int n = Components.Count, i = 0; i < n; i++) {
            var component = Components[i];
            lastPush = component.PushAmount.AsFloat;
            var push = Components[i].PushAmount.AsFloat;
            push -= Deadband;
            if(push < 0) {
                push = 0;
            }
            lastPush = push;
            // With InvertedPush a reading of 0 means full stroke: a reading of 300 with MaxStroke
            // 900 places the body 600 × 0.0001 = 0.06 units back along -forward.
            if(InvertedPush) {
                push = MaxStroke - push;
            }
            var axis = component.T.forward;
            var movement = -axis * (WorldMultiplier * push);
            component.LastPushAmount = lastPush;
            component.Body.transform.localPosition = component.BasePosition + component.Body.transform.parent.InverseTransformVector(movement);
            component.LastPosition = component.T.position;
            component.RelayBar = lastPush;
            component.MovedLast = int.MaxValue;
            component.SettledPosition = new UnityEngine.Plane(component.T.forward, component.T.position);
        }
    }
    /// <summary>
    /// Builds one LongwallComponent for theObject, then recurses depth-first into each forward
    /// RelatedTo target with a matching Relationship, so Components ends up in chain order starting
    /// at this object.
    /// </summary>
    public void AddRelatedComponent(UnityEngine.GameObject theObject) {
        var component = new LongwallComponent();
        component.T = theObject.transform;
        // Property paths are '/' + object name + suffix; a plain suffix such as 'Pressure' on
        // object 'S1' is joined with a dot to give '/S1.Pressure', while a suffix that already
        // holds '/' or '.' is joined with '/'.
        if(RelativePressure.Contains("/") || RelativePressure.Contains(".")) {
            component.RoofPressure = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativePressure);
        } else {
            component.RoofPressure = InteractionSystem.GetProp("/" + theObject.name + "." + RelativePressure);
        }
        if(RelativeExtension.Contains("/") || RelativeExtension.Contains(".")) {
            component.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "/" + RelativeExtension);
        } else {
            component.PushAmount = InteractionSystem.GetProp("/" + theObject.name + "." + RelativeExtension);
        }
        // The moving body is the pressure property's GameObject or, with PressureDepth above zero,
        // that many parents up its hierarchy.
        component.Body = component.RoofPressure.gameObject;
        for (int n = 1; n <= PressureDepth; n++) {
            component.Body = component.Body.transform.parent.gameObject;
        }
        component.LastPosition = theObject.transform.position;
        component.BasePosition = component.Body.transform.localPosition;
        // A kinematic Rigidbody without gravity is added only when the body has none, so an
        // existing one keeps its settings.
        var x = component.Body.GetComponent<UnityEngine.Rigidbody>();
        if(x == null) {
            x = component.Body.AddComponent<UnityEngine.Rigidbody>();
            x.isKinematic = true;
            x.useGravity = false;
            x.mass = 0;
        }
        Components.Add(component);
        var related = theObject.GetComponents<RelatedTo>();
        foreach (var t in related) {
            if(t.Forwards && t.Relationship == Relationship && t.Target != null) {
                AddRelatedComponent(t.Target);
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
    /// <summary>
    /// Per-support state. LastPushAmount and RelayBar are in push units, LastPosition and
    /// SettledPosition are world space, and MovedLast is 0 for a support that did not advance this
    /// frame, int.MaxValue for one that did, or a propagation depth set by the correction queue.
    /// </summary>
    public class LongwallComponent {
        public UnityEngine.Plane SettledPosition;
        public UnityEngine.Transform T;
        public SharedProperty PushAmount;
        public SharedProperty RoofPressure;
        public UnityEngine.GameObject Body;
        public UnityEngine.GameObject Panline;
        public float LastPushAmount;
        public float RelayBar;
        public UnityEngine.Vector3 LastPosition = UnityEngine.Vector3.zero;
        public UnityEngine.Vector3 BasePosition = UnityEngine.Vector3.zero;
        public UnityEngine.Vector3 RelayBarUnitSize = UnityEngine.Vector3.zero;
        public int MovedLast = int.MaxValue;
    }
    /// <summary>
    /// Writes a push value and forces listeners to be notified even if it is unchanged; indices at
    /// or past Count are ignored.
    /// </summary>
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
        var backStepB = num / 2;
        // Any external move of the middle support (index Count / 2) forces a full Reset for this
        // frame. An empty list throws inside the try and makes Update return, so nothing else
        // runs.
        try {
            if(Components[backStepB].T.position != Components[backStepB].LastPosition) {
                UnityEngine.Debug.Log("Triggering Reset - Roof Supports Have Moved Unexpectedly!");
                Reset();
                return;
            }
        } catch {
            return;
        }
        // The first frame on which component 0 reports a real number triggers one Reset, aligning
        // all bodies with their readings before deltas are measured.
        if(!float.IsNaN(Components[0].PushAmount.AsFloat) && FirstApplication) {
            FirstApplication = false;
            Reset();
            return;
        }
        for (int i = 0; i < num; i++) {
            var component = Components[i];
            lastEPush = component.PushAmount.AsFloat;
            lastEPush -= Deadband;
            if(lastEPush < 0) {
                lastEPush = 0;
            }
            delta = lastEPush - component.LastPushAmount;
            // A NaN reading skips the support entirely, so it keeps last frame's MovedLast.
            if(float.IsNaN(lastEPush)) {
                continue;
            }
            // With InvertedPush a falling reading is an advance: a drop from 500 to 400 gives
            // delta -100, negated to +100, which moves the support 100 × 0.0001 = 0.01 units along
            // forward.
            if(InvertedPush) {
                delta = -delta;
            }
            component.MovedLast = 0;
            if(delta != 0) {
                var push = Components[i].PushAmount.AsFloat;
                push -= Deadband;
                if(push < 0) {
                    push = 0;
                }
                if(InvertedPush) {
                    push = MaxStroke - push;
                }
                var axis = component.T.forward;
                var movement = -axis * (WorldMultiplier * push);
                // A support only advances while its roof pressure is at or above SetThreshold;
                // below it, only a negative delta is applied, shortening the relay bar.
                if(component.RoofPressure.AsFloat >= SetThreshold) {
                    if(delta > 0) {
                        component.MovedLast = int.MaxValue;
                        var dist1 = component.SettledPosition.GetDistanceToPoint(Components[i].T.position + axis * (delta * WorldMultiplier));
                        // If the advanced position would lie behind last frame's settled plane the
                        // step is refused and LastPushAmount is left unchanged, so the same delta
                        // is tried again next frame.
                        if(dist1 < 0) {
                            UnityEngine.Debug.LogWarning("Bad Movement - This Would Cause A Backtrack");
                            continue;
                        }
                        Components[i].T.position += axis * (delta * WorldMultiplier);
                        Components[i].RelayBar += delta;
                        component.LastPosition = component.T.position;
                        anyMoved = true;
                    }
                } else {
                    if(delta < 0) {
                        Components[i].RelayBar += delta;
                    }
                }
                component.LastPushAmount = lastEPush;
                // Without VirtualRelayBar the body follows the raw push reading; with it, the body
                // follows the accumulated RelayBar clamped to 0..MaxStroke.
                if(!VirtualRelayBar) {
                    component.Body.transform.localPosition = component.BasePosition + component.Body.transform.parent.InverseTransformVector(movement);
                } else {
                    if(component.RelayBar < 0) {
                        component.RelayBar = 0;
                    }
                    if(component.RelayBar > MaxStroke) {
                        component.RelayBar = MaxStroke;
                    }
                    component.Body.transform.localPosition = component.BasePosition + component.Body.transform.parent.InverseTransformVector(-axis * (WorldMultiplier * component.RelayBar));
                }
            }
        }
        // AlternateMethod seeds the queue with every advanced support that sits next to a
        // stationary one (MovedLast 0), so correction spreads outward from fixed supports.
        if(AlternateMethod) {
            if(anyMoved) {
                var count = Components.Count;
                var toProcess = new System.Collections.Generic.List<ToProcessItem>();
                int n;
                for (n = 0; n < count; n++) {
                    if(Components[n].MovedLast != 0) {
                        continue;
                    }
                    if(n != 0) {
                        if(Components[n - 1].MovedLast == int.MaxValue) {
                            toProcess.Add(new ToProcessItem(n, n - 1));
                        }
                    }
                    if(n != count - 1) {
                        if(Components[n + 1].MovedLast == int.MaxValue) {
                            toProcess.Add(new ToProcessItem(n, n + 1));
                        }
                    }
                }
                var dist = 0f;
                var corr = UnityEngine.Vector3.zero;
                while (toProcess.Count > 0) {
                    var tp = toProcess[0];
                    toProcess.RemoveAt(0);
                    var toProcc = tp.ItemNo;
                    var paramItem = tp.ItemFrom;
                    var procCur = Components[toProcc];
                    if(procCur.MovedLast != int.MaxValue) {
                        continue;
                    }
                    var pln = new UnityEngine.Plane(Components[toProcc].T.forward, Components[paramItem].T.position);
                    var preDepth = Components[paramItem].MovedLast;
                    dist = pln.GetDistanceToPoint(procCur.T.position);
                    // Only an overshoot beyond DistanceThreshold is corrected, and only down to
                    // the threshold: with threshold 0.009 and dist 0.03 the support is pulled back
                    // 0.021 units and RelayBar loses 0.021 / 0.0001 = 210 units.
                    if(UnityEngine.Mathf.Abs(dist) > DistanceThreshold) {
                        var corrAm = dist;
                        if(dist > 0) {
                            corrAm -= DistanceThreshold;
                            corr = -procCur.T.forward * corrAm;
                            if(corrAm < 0) {
                                UnityEngine.Debug.LogWarning("INVERTED CORRECTION DETECTED!");
                            }
                            var dPl = procCur.SettledPosition.GetDistanceToPoint(procCur.T.position + corr);
                            // The pull-back is skipped when the corrected point would still lie
                            // ahead of the support's settled plane.
                            if(dPl > 0) {
                                continue;
                            }
                            procCur.T.position += corr;
                            procCur.RelayBar -= corr.magnitude / WorldMultiplier;
                            if(procCur.RelayBar < 0) {
                                procCur.RelayBar = 0;
                            }
                            if(procCur.RelayBar > MaxStroke) {
                                procCur.RelayBar = MaxStroke;
                            }
                            Components[toProcc].LastPosition = procCur.T.position;
                        }
                        // MovedLast records depth from the stationary seed: a support corrected
                        // from a seed with 0 gets 1, its next neighbour 2.
                        procCur.MovedLast = preDepth + 1;
                    }
                    // Propagation keeps the direction of travel, queueing only the next neighbour
                    // away from the reference that is still marked as advanced.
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
        } else {
            // Default method: up to MinSnakeLength + 1 sweeps over the interior supports, stopping
            // early after a sweep that moves nothing. The last support is never moved here and the
            // first only as the previous neighbour of support 1.
            if(anyMoved) {
                var count = Components.Count;
                var postDepth = 0;
                var dist = 0f;
                var dDist = 0f;
                var corr = UnityEngine.Vector3.zero;
                while (postDepth < MinSnakeLength + 1) {
                    var postMoved = false;
                    for (int i = 1; i < count - 1; i++) {
                        var procCur = Components[i];
                        // This plane through the previous support contains world up and its right
                        // axis, so distances run along its forward direction; dDist fixes the
                        // plane's sign so that a positive dist means the current support is ahead.
                        var pln = new UnityEngine.Plane(Components[i - 1].T.position, Components[i - 1].T.position + UnityEngine.Vector3.up, Components[i - 1].T.position + Components[i - 1].T.right);
                        dist = pln.GetDistanceToPoint(procCur.T.position);
                        if(UnityEngine.Mathf.Abs(dist) > DistanceThreshold) {
                            dDist = pln.GetDistanceToPoint(Components[i - 1].T.position + Components[i - 1].T.forward);
                            if(dDist < 0) {
                                dist = -dist;
                            }
                            // A support lagging behind its predecessor is pulled forward to within
                            // DistanceThreshold of its plane; one that is ahead instead drags the
                            // predecessor forward to within the threshold of its own plane. Either
                            // way RelayBar drops by the distance moved in push units, clamped to
                            // 0..MaxStroke.
                            if(dist < 0) {
                                corr = pln.ClosestPointOnPlane(procCur.T.position) - procCur.T.position;
                                corr -= corr.normalized * DistanceThreshold;
                                procCur.T.position += corr;
                                procCur.RelayBar -= corr.magnitude / WorldMultiplier;
                                if(procCur.RelayBar < 0) {
                                    procCur.RelayBar = 0;
                                }
                                if(procCur.RelayBar > MaxStroke) {
                                    procCur.RelayBar = MaxStroke;
                                }
                                Components[i].LastPosition = procCur.T.position;
                                postMoved = true;
                            } else {
                                pln = new UnityEngine.Plane(Components[i].T.position, Components[i].T.position + UnityEngine.Vector3.up, Components[i].T.position + Components[i].T.right);
                                var transform = Components[i - 1].T;
                                corr = (pln.ClosestPointOnPlane(transform.position) - transform.position);
                                corr -= corr.normalized * DistanceThreshold;
                                transform.position += corr;
                                Components[i - 1].RelayBar -= corr.magnitude / WorldMultiplier;
                                if(Components[i - 1].RelayBar < 0) {
                                    Components[i - 1].RelayBar = 0;
                                }
                                if(Components[i - 1].RelayBar > MaxStroke) {
                                    Components[i - 1].RelayBar = MaxStroke;
                                }
                                Components[i - 1].LastPosition = transform.position;
                                postMoved = true;
                            }
                        }
                    }
                    postDepth++;
                    if(!postMoved) {
                        break;
                    }
                }
            }
        }
        // Every support's settled plane is refreshed here so the next frame's backtrack and skip
        // tests compare against this frame's final positions.
        foreach (var component in Components) {
            component.SettledPosition = new UnityEngine.Plane(component.T.forward, component.T.position);
        }
    }
    /// <summary>
    /// Queue entry for the correction pass: the constructor's first argument is the reference
    /// support (ItemFrom) and the second the support to correct (ItemNo).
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
