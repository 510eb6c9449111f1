// Stand-in for Unity animation (legacy Animation/AnimationState/AnimationClip, Animator with its parameters and states): times advance with Time, no poses are sampled.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public sealed class AnimationClip : Object
    {
        public float length = 1f;
        public float frameRate = 60f;
        public bool legacy = true;
        public WrapMode wrapMode;
        public Bounds localBounds;
        readonly Dictionary<string, AnimationCurve> m_Curves = new Dictionary<string, AnimationCurve>();
        public AnimationClip() { name = ""; }
        public void SetCurve(string relativePath, System.Type type, string propertyName, AnimationCurve curve)
        {
            string key = relativePath + "|" + (type != null ? type.Name : "") + "|" + propertyName;
            if (curve == null) { m_Curves.Remove(key); } else m_Curves[key] = curve;
            length = 0f;
            foreach (AnimationCurve c in m_Curves.Values) if (c.length > 0) length = Mathf.Max(length, c[c.length - 1].time);
        }
        public void ClearCurves() { m_Curves.Clear(); length = 0f; }
        public void EnsureQuaternionContinuity() { }
        /// <summary>
        /// Does nothing in this stub; Unity poses the object's transforms at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
        /// <summary>
        /// The event is dropped, so it never fires; Unity stores it and calls the named function
        /// when playback passes its time.
        /// </summary>
        public void AddEvent(AnimationEvent evt) { }
    }

    public sealed class AnimationEvent
    {
        public float time;
        public string functionName, stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public sealed class AnimationState
    {
        internal bool m_Playing;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get { return m_Playing; } set { m_Playing = value; } }
        public float weight = 1f;
        public float speed = 1f;
        public float time;
        public WrapMode wrapMode;
        public int layer;
        public AnimationBlendMode blendMode;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        public float normalizedSpeed { get { return length > 0f ? speed / length : 0f; } set { speed = value * length; } }

        // Advances the time; a non-looping state that runs off its end stops and rewinds (as Unity's Once).
        internal void Advance(float dt, WrapMode ownerMode)
        {
            if (!m_Playing) return;
            time += dt * speed;
            float len = length;
            WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : ownerMode;
            if (len <= 0f) { m_Playing = false; time = 0f; return; }
            bool past = speed >= 0f ? time >= len : time <= 0f;
            if (!past) return;
            switch (mode)
            {
                case WrapMode.Loop: time = ((time % len) + len) % len; break;
                case WrapMode.PingPong: speed = -speed; time = Mathf.Clamp(time, 0f, len); break;
                case WrapMode.ClampForever: time = Mathf.Clamp(time, 0f, len); break;
                default: m_Playing = false; time = 0f; break;
            }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        static readonly List<Animation> s_All = new List<Animation>();
        static bool s_Hooked;
        public AnimationClip clip;
        public bool playAutomatically = true, animatePhysics;
        public WrapMode wrapMode = WrapMode.Default;
        public AnimatorCullingMode cullingType;

        public Animation()
        {
            s_All.Add(this);
            if (!s_Hooked) { s_Hooked = true; EngineHost.FrameStart += Tick; }
        }

        static void Tick()
        {
            s_All.RemoveAll(a => a == null);
            float dt = Time.deltaTime;
            foreach (Animation a in s_All.ToArray())
                if (a.isActiveAndEnabled) foreach (AnimationState s in a.m_States.ToArray()) s.Advance(dt, a.wrapMode);
        }

        AnimationState Find(string name) { foreach (AnimationState s in m_States) if (s.name == name) return s; return null; }

        // The clips of scene assets are not available: a state asked for by name is made on demand (1 s clip) so the caller can drive it.
        AnimationState Get(string name)
        {
            if (name == null) return null;
            AnimationState s = Find(name);
            if (s == null)
            {
                AnimationClip c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
                s = new AnimationState { clip = c, name = name, wrapMode = c.wrapMode };
                m_States.Add(s);
            }
            return s;
        }

        /// <summary>
        /// An unknown name gives a new playing-ready state here, so Play of any name returns true.
        /// Unity gives null from the indexer and false from Play.
        /// </summary>
        public AnimationState this[string name] { get { return Get(name); } }
        public bool isPlaying { get { foreach (AnimationState s in m_States) if (s.m_Playing) return true; return false; } }
        public bool IsPlaying(string name) { AnimationState s = Find(name); return s != null && s.m_Playing; }
        public int GetClipCount() { return m_States.Count; }
        public AnimationClip GetClip(string name) { AnimationState s = Find(name); return s != null ? s.clip : null; }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            AnimationState s = Find(newName);
            if (s == null) { s = new AnimationState { name = newName }; m_States.Add(s); }
            s.clip = clip; s.wrapMode = clip.wrapMode;
        }
        /// <summary>
        /// The frame range and loop frame are ignored, and the whole clip is added as in the
        /// two-argument overload.
        /// </summary>
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame = false) { AddClip(clip, newName); }
        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }
        public void RemoveClip(AnimationClip clip) { m_States.RemoveAll(s => s.clip == clip); }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState s = Get(animation);
            if (s == null) return false;
            foreach (AnimationState o in m_States) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) { o.m_Playing = false; o.time = 0f; }
            s.m_Playing = true; s.weight = 1f;
            return true;
        }
        /// <summary>
        /// No fade happens: the state jumps at once to full weight and the others on its layer stop
        /// and rewind. Unity blends weights over fadeLength.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f)
        {
            AnimationState s = Get(animation);
            if (s != null) { s.m_Playing = true; s.weight = targetWeight; }
        }
        /// <summary>
        /// Nothing is queued: the animation starts at once and stops others as Play does, and the
        /// named state itself is returned. Unity waits according to QueueMode and returns a new
        /// copy of the state.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); return Get(animation); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer) { return PlayQueued(animation, queue, mode); }
        public void Stop() { foreach (AnimationState s in m_States) { s.m_Playing = false; s.time = 0f; } }
        public void Stop(string name) { AnimationState s = Find(name); if (s != null) { s.m_Playing = false; s.time = 0f; } }
        public void Rewind() { foreach (AnimationState s in m_States) s.time = 0f; }
        public void Rewind(string name) { AnimationState s = Find(name); if (s != null) s.time = 0f; }
        /// <summary>
        /// Does nothing here; Unity samples the current states onto the object.
        /// </summary>
        public void Sample() { }
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }

        void Start() { if (playAutomatically && clip != null) Play(clip.name); }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullHash, m_ShortHash;
        internal float m_Length, m_NormalizedTime, m_Speed;
        internal bool m_Loop;
        public int fullPathHash { get { return m_FullHash; } }
        public int nameHash { get { return m_FullHash; } }
        public int shortNameHash { get { return m_ShortHash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }
        public int tagHash { get { return 0; } }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_FullHash || h == m_ShortHash; }
        public bool IsTag(string tag) { return false; }
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime;
        public bool IsName(string name) { return false; }
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public class Animator : Behaviour
    {
        class Layer { public string state = ""; public float start; public float weight = 1f; }
        readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        readonly HashSet<int> m_Triggers = new HashSet<int>();
        readonly Dictionary<int, string> m_Names = new Dictionary<int, string>();
        readonly Dictionary<int, Layer> m_Layers = new Dictionary<int, Layer>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public Avatar avatar;
        public float speed = 1f;
        public bool applyRootMotion, logWarnings = true, fireEvents = true;
        public AnimatorCullingMode cullingMode;
        public AnimatorUpdateMode updateMode;
        // Length given to every state (clips are not available).
        const float StateLength = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261u;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619u; }
                return (int)h;
            }
        }
        int Id(string name) { int id = StringToHash(name); m_Names[id] = name; return id; }

        public void SetFloat(string name, float value) { m_Floats[Id(name)] = value; }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        /// <summary>
        /// The value is set at once; Unity moves it toward the target over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }
        public void SetInteger(string name, int value) { m_Ints[Id(name)] = value; }
        public void SetInteger(int id, int value) { m_Ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }
        public void SetBool(string name, bool value) { m_Bools[Id(name)] = value; }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }
        /// <summary>
        /// A trigger stays set until ResetTrigger, because no transition consumes it here. In
        /// Unity, a transition that uses the trigger resets it.
        /// </summary>
        public void SetTrigger(string name) { m_Triggers.Add(Id(name)); }
        public void SetTrigger(int id) { m_Triggers.Add(id); }
        public void ResetTrigger(string name) { m_Triggers.Remove(StringToHash(name)); }
        public void ResetTrigger(int id) { m_Triggers.Remove(id); }
        internal bool IsTriggerSet(string name) { return m_Triggers.Contains(StringToHash(name)); }

        public int parameterCount { get { return m_Names.Count; } }
        /// <summary>
        /// Only names set through a string overload are listed, typed by whichever table holds
        /// them, and defaults are the current values. Unity lists the controller's own parameters.
        /// </summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> r = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<int, string> kv in m_Names)
                {
                    AnimatorControllerParameter p = new AnimatorControllerParameter { name = kv.Value };
                    if (m_Floats.ContainsKey(kv.Key)) { p.type = AnimatorControllerParameterType.Float; p.defaultFloat = m_Floats[kv.Key]; }
                    else if (m_Ints.ContainsKey(kv.Key)) { p.type = AnimatorControllerParameterType.Int; p.defaultInt = m_Ints[kv.Key]; }
                    else if (m_Bools.ContainsKey(kv.Key)) { p.type = AnimatorControllerParameterType.Bool; p.defaultBool = m_Bools[kv.Key]; }
                    else p.type = AnimatorControllerParameterType.Trigger;
                    r.Add(p);
                }
                return r.ToArray();
            }
        }

        Layer L(int layer) { Layer l; if (!m_Layers.TryGetValue(layer, out l)) { l = new Layer { start = Time.time }; m_Layers[layer] = l; } return l; }
        public int layerCount { get { return System.Math.Max(1, m_Layers.Count); } }
        public float GetLayerWeight(int layerIndex) { return L(layerIndex).weight; }
        public void SetLayerWeight(int layerIndex, float weight) { L(layerIndex).weight = weight; }
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Layer l = L(layer < 0 ? 0 : layer);
            l.state = stateName ?? "";
            l.start = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * StateLength / Mathf.Max(Mathf.Abs(speed), 1e-4f));
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { string n; Play(m_Names.TryGetValue(stateNameHash, out n) ? n : stateNameHash.ToString(), layer, normalizedTime); }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(stateName, layer, normalizedTime); }
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer = -1, float fixedTime = 0f) { Play(stateName, layer, fixedTime / StateLength); }
        internal string CurrentStateName(int layer) { return L(layer).state; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = L(layerIndex);
            float t = (Time.time - l.start) * speed / StateLength;
            return new AnimatorStateInfo { m_FullHash = StringToHash(GetLayerName(layerIndex) + "." + l.state), m_ShortHash = StringToHash(l.state), m_Length = StateLength, m_NormalizedTime = t, m_Speed = speed };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }
        /// <summary>
        /// Every state is reported as present; Unity returns false for an ID that is not in that
        /// layer.
        /// </summary>
        public bool HasState(int layerIndex, int stateID) { return true; }
        public void Rebind() { m_Layers.Clear(); }
        /// <summary>
        /// Does nothing here; Unity evaluates the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public bool isInitialized { get { return true; } }
        public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }
        public bool isHuman { get { return avatar != null; } }
        /// <summary>
        /// Always null here; Unity returns the mapped bone of a humanoid rig.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) { return null; }
    }

    public class Avatar : Object { public bool isValid { get { return true; } } public bool isHuman { get { return true; } } }
    public enum HumanBodyBones { Hips = 0, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head, LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand }
}
