using UnityEngine;
using System.Collections.Generic;

// Arbitrates the camera controllers and the user's input (on DataCore).
// - One IControlMethod is active at a time; a controller made active takes over from the previous one.
// - LockControl: scripted camera moves take the camera; the active controller is disabled until
//   the last lock is released, then re-synced to where the camera was left.
// - LockUI: a UI has taken the screen; world menus stay closed meanwhile.
// - BlockoutRect: screen rects (mouse coordinates) registered during a frame by GUI panels are
//   tested by BlockoutTest during the next frame, so clicks on panels don't reach the world.
// - Consumed: input taken this frame or the last one by a UI.
public class ControlSystem : MonoBehaviour
{
    public enum ConsumeType { none, keyboard, mouse }

    public static ControlSystem Instance;

    static List<IControlMethod> Methods = new List<IControlMethod>();
    static IControlMethod Active;
    static List<GameObject> ControlLocks = new List<GameObject>();
    static List<GameObject> UILocks = new List<GameObject>();

    static List<Rect> Blockouts = new List<Rect>();
    static List<Rect> NextBlockouts = new List<Rect>();
    static int BlockoutFrame = -1;

    ConsumeType m_Consumed = ConsumeType.none;
    int ConsumedFrame = -1;

    public ConsumeType Consumed
    {
        get
        {
            // Consumed holds for the frame it is set and the next one only, e.g. set on frame 10,
            // it reads back on frames 10 and 11 and is none from frame 12.
            if (Time.frameCount - ConsumedFrame > 1)
            {
                return ConsumeType.none;
            }
            return m_Consumed;
        }
        set
        {
            m_Consumed = value;
            ConsumedFrame = Time.frameCount;
        }
    }

    void Awake()
    {
        Instance = this;
    }

    #region Controllers
    public static void RegisterControlMethod(IControlMethod M)
    {
        // Registering the same controller twice is ignored.
        if (!Methods.Contains(M))
        {
            Methods.Add(M);
        }
    }

    public static void UnregisterControlMethod(IControlMethod M)
    {
        Methods.Remove(M);
        if (Active == M)
        {
            Active = null;
            if (Methods.Count > 0)
            {
                // The most recently registered remaining controller takes over, but it is enabled
                // only if no control lock is held.
                Active = Methods[Methods.Count - 1];
                if (!isLocked)
                {
                    Active.EnableController();
                }
            }
        }
    }

    public static void ActiveControlMethod(IControlMethod M)
    {
        if (Active == M)
        {
            return;
        }
        if (Active != null)
        {
            Active.DisableController();
        }
        Active = M;
        if (!isLocked)
        {
            M.EnableController();
        }
        else
        {
            // While locked, the new controller is kept disabled; the last UnlockControl enables
            // and re-syncs it.
            M.DisableController();
        }
    }

    public static IControlMethod GetActiveControlMethod()
    {
        return Active;
    }

    // Re-reads the camera into the active controller after the camera was moved from outside.
    public static void Tare()
    {
        // Tare, SetRotation and LookAt require an active controller.
        Active.Sync();
    }

    public static void SetRotation(Quaternion Q)
    {
        Active.SetRotation(Q);
    }

    public static void LookAt(Vector3 V)
    {
        Active.LookAt(V);
    }

    // A script drives the camera: returns true if a controller was suspended (call EndControl later).
    public static bool StartControl()
    {
        // With no active controller nothing is suspended, so the caller must not call EndControl.
        if (Active == null)
        {
            return false;
        }
        Active.DisableController();
        return true;
    }

    public static void EndControl()
    {
        // While a lock is held, re-enabling is left to the last UnlockControl.
        if (Active == null || isLocked)
        {
            return;
        }
        Active.EnableController();
        Active.Sync();
    }
    #endregion

    #region Locks
    public static bool isLocked
    {
        get { return ControlLocks.Count > 0; }
    }

    public static void LockControl(GameObject G)
    {
        // Each GameObject holds at most one lock, so locking twice needs only one UnlockControl.
        if (ControlLocks.Contains(G))
        {
            return;
        }
        ControlLocks.Add(G);
        // Only the first lock disables the controller; further locks only add to the count.
        if (ControlLocks.Count == 1 && Active != null)
        {
            Active.DisableController();
        }
    }

    public static void UnlockControl(GameObject G)
    {
        // Unlocking an object that holds no lock changes nothing.
        if (!ControlLocks.Remove(G))
        {
            return;
        }
        if (ControlLocks.Count == 0 && Active != null)
        {
            Active.EnableController();
            // Sync after enabling so the controller resumes from where the script left the camera.
            Active.Sync();
        }
    }

    public static void LockUI(GameObject G)
    {
        if (!UILocks.Contains(G))
        {
            UILocks.Add(G);
        }
    }

    public static void UnlockUI(GameObject G)
    {
        UILocks.Remove(G);
    }

    public static bool isUIActive()
    {
        return UILocks.Count > 0;
    }
    #endregion

    #region Blockout
    static void NextFrame()
    {
        // The lists swap at most once per frame, on the first call of that frame.
        if (BlockoutFrame == Time.frameCount)
        {
            return;
        }
        // Rects registered last frame become current; after a frame with no calls they are
        // dropped. E.g. a rect registered on frame 5 is tested on frame 6, but on frame 8 after no
        // calls on frames 6 and 7 the list is empty.
        if (BlockoutFrame == Time.frameCount - 1)
        {
            Blockouts = NextBlockouts;
        }
        else
        {
            Blockouts = new List<Rect>();
        }
        NextBlockouts = new List<Rect>();
        BlockoutFrame = Time.frameCount;
    }

    public static void BlockoutRect(Rect R)
    {
        NextFrame();
        NextBlockouts.Add(R);
    }

    // True if the point is clear of every GUI panel registered last frame.
    public static bool BlockoutTest(Vector2 P)
    {
        NextFrame();
        foreach (Rect R in Blockouts)
        {
            if (R.Contains(P))
            {
                return false;
            }
        }
        return true;
    }
    #endregion

    #region Input
    public static void ConsumeKeyboardInput()
    {
        // Needs a ControlSystem whose Awake has run, since Instance is set there.
        Instance.Consumed = ConsumeType.keyboard;
    }

    public static bool ConsumedKeyboardInput()
    {
        return Instance.Consumed == ConsumeType.keyboard;
    }

    public static bool ConsumedMouseInput()
    {
        return Instance.Consumed == ConsumeType.mouse;
    }
    #endregion
}
