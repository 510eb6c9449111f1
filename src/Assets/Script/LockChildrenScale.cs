/*
 * Keeps chosen descendants of this object at the world scale they had when tracking began, while
 * the object's own local scale changes. AddToObject picks targets by name suffix and attaches the
 * component. Start records the starting scale and each target's world scale, and Update acts only
 * when localScale differs from the last value seen. Each target is briefly unparented, given its
 * recorded scale times ScaleMultiplier, and reparented keeping that world scale.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LockChildrenScale : MonoBehaviour
{
    class ChildScale
    {
        public Transform T;
        public Vector3 LossyScale;
    }

    /// <summary>
    /// Targets paired with the world scale recorded when each was first tracked; destroyed ones are
    /// dropped in Update.
    /// </summary>
    List<ChildScale> Children;

    Vector3 PrevScale;

    /// <summary>
    /// When null or empty, every descendant is tracked instead, including inactive ones and ones
    /// found later.
    /// </summary>
    public List<GameObject> objects;

    public float ScaleMultiplier = 1;

    /// <summary>
    /// When true, targets also shrink with the object's smallest per-axis scale ratio against
    /// StartScale, but never grow.
    /// </summary>
    public bool  SmallestScaleAdjust = true;

    Vector3 StartScale;

    public Vector3 AdjustedScale;

    public float SmallestScaleValue = Mathf.Infinity;

    /// <summary>
    /// Always attaches with multiplier 1 and no smallest-axis adjustment. Only active transforms,
    /// the root included, whose names end with lockString under ordinal comparison are collected;
    /// if none match, the component falls back to tracking all descendants.
    /// </summary>
    public static void AddToObject(GameObject theObject, string lockString = "_ls")
    {
        float scaleMultiplier = 1f;
        bool adjustToSmallest = false;
       Transform[] trs = theObject.GetComponentsInChildren<Transform>();

       List<GameObject> List = new List<GameObject>();

       for (int i = 0; i < trs.Length; i++)
       {
           if (trs[i].name.EndsWith(lockString, System.StringComparison.Ordinal))
           {
               List.Add(trs[i].gameObject);
           }
       }

       
       LockChildrenScale Lcs = theObject.gameObject.AddComponent<LockChildrenScale>();
       
       Lcs.objects = List;
       Lcs.ScaleMultiplier = scaleMultiplier;
       Lcs.SmallestScaleAdjust = adjustToSmallest;

    }

    public static void AddToObject(GameObject theObject, float multiplier = 1f, bool AdjustToSmallest = false ,string lockString = "_ls")
    {
        Transform[] trs = theObject.GetComponentsInChildren<Transform>();

        List<GameObject> List = new List<GameObject>();

        for(int i = 0; i < trs.Length; i ++)
        {
            if(trs[i].name.EndsWith(lockString, System.StringComparison.Ordinal))
            {

                List.Add(trs[i].gameObject);
            }
        }


        LockChildrenScale Lcs = theObject.gameObject.AddComponent<LockChildrenScale>();

        Lcs.objects = List;
        Lcs.ScaleMultiplier = multiplier;
        Lcs.SmallestScaleAdjust = AdjustToSmallest;
    }



    /// <summary>
    /// Start runs before the first Update, so the list assigned by AddToObject is already in place
    /// here.
    /// </summary>
    void Start()
    {
        PrevScale = transform.localScale;
        StartScale = PrevScale;
        Children = new List<ChildScale>();

        if (objects == null || objects.Count == 0)
        {
            Transform[] trs = transform.GetComponentsInChildren<Transform>(true);
            foreach (Transform tr in trs)
            {
                if (tr != transform)
                {
                    ChildScale CS = new ChildScale();
                    CS.T = tr;
                    CS.LossyScale = tr.lossyScale;
                    Children.Add(CS);
                }
            }
        }
        else
        {
            foreach (GameObject obj in objects)
            {
                if (obj.transform != transform)
                {
                    ChildScale CS = new ChildScale();
                    CS.T = obj.transform;
                    CS.LossyScale = obj.transform.lossyScale;
                    Children.Add(CS);
                }
            }
        }


    }

    // Update is called once per frame
    public void Update()
    {
        if (transform.localScale != PrevScale)
        {
            Transform[] trs = transform.GetComponentsInChildren<Transform>(true);
            foreach (Transform tr in trs)
            {
                // Only the automatic mode picks up descendants created after Start; an explicit
                // list never grows.
                if ((objects == null || objects.Count == 0) && Children.Find(x => x.T == tr) == null)
                {
                    if (tr != transform)
                    {
                        ChildScale CS = new ChildScale();
                        CS.T = tr;
                        CS.LossyScale = tr.lossyScale;
                        Children.Add(CS);
                    }
                }
            }

            // Iterating a copy lets destroyed entries be removed from Children inside the loop.
            foreach (ChildScale CS in Children.ToArray())
            {


                if (CS.T != null)
                {
                    Transform temp = CS.T.parent;
                    // Without a parent, localScale is the world scale, so the recorded world scale
                    // applies directly; SetParent(temp) then keeps that world scale and recomputes
                    // the local one.
                    CS.T.SetParent(null);
                    if (SmallestScaleAdjust)
                    {

                        // Example: with StartScale (2,2,2) and localScale (4,1,2), the ratios are
                        // 2, 0.5 and 1, so targets get half their recorded scale; at (4,4,4) the
                        // ratio 2 is capped to 1 below and targets keep their size.
                        SmallestScaleValue = Mathf.Abs(transform.localScale.x) / StartScale.x;

                        if ((Mathf.Abs(transform.localScale.y) / StartScale.y) < SmallestScaleValue)
                            SmallestScaleValue = Mathf.Abs(transform.localScale.y) / StartScale.y;



                        if ((Mathf.Abs(transform.localScale.z) / StartScale.z) < SmallestScaleValue)
                            SmallestScaleValue = Mathf.Abs(transform.localScale.z) / StartScale.z;

                        AdjustedScale = new Vector3(Mathf.Abs(transform.localScale.x) / StartScale.x, Mathf.Abs(transform.localScale.y) / StartScale.y, Mathf.Abs(transform.localScale.z) / StartScale.z);

                        if(SmallestScaleValue > 1)
                        {
                            SmallestScaleValue = 1;
                        }
                        CS.T.localScale = CS.LossyScale * SmallestScaleValue * ScaleMultiplier;
                        Debug.Log("Lossy Scale : "+ CS.T.lossyScale);

                    }
                    else
                    {
                        CS.T.localScale = CS.LossyScale * ScaleMultiplier;
                    }


                    CS.T.SetParent(temp);
                }
                else
                {
                    Children.Remove(CS);
                }
            }
            // Storing the scale means later frames do nothing until it changes again.
            PrevScale = transform.localScale;
        }
    }
}
