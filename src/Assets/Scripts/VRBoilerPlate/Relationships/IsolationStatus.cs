/*
 * Shows an isolation status line for the object it sits on, worked out from the isolation points
 * reachable through its RelatedTo links. Activate clears the cached state and, for each RelatedTo
 * on the object, follows links of the same relationship until it reaches objects carrying a
 * matching IsolationPoint, keeping one entry per object and relationship. DrawIt reduces those
 * entries to one label: any active point gives "Not Isolated", otherwise any unknown one gives
 * "Unknown", otherwise "Isolated", which is also shown when none were found.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Isolation Status is a UI element, which should be added as additional info to an object. It will display if the neccissary
/// isolation points have been activated.
/// </summary>
public class IsolationStatus : AdditionalUIData
{
    /// <summary>
    /// IP is the first IsolationPoint on the object whose relationship matches, and stays null if
    /// there is none.
    /// </summary>
    private class IsoPointInfo
    {
        public GameObject G;
        public string Relationship;
        public Identity I;
        public IsolationPoint IP;

        public IsoPointInfo(string Rel, GameObject GO)
        {
            G = GO;
            Relationship = Rel;
            I = GO.GetComponent<Identity>();
            foreach (IsolationPoint Iso in GO.GetComponents<IsolationPoint>())
            {
                if (Iso.Relationship == Rel) { IP = Iso; break; }
            }
        }
    }

    /// <summary>
    /// Objects already descended into during one Activate, so cyclic RelatedTo links cannot recurse
    /// forever; cleared at the start of each Activate.
    /// </summary>
    private List<GameObject> CyclePrevention = new List<GameObject>();
    private List<IsoPointInfo> IsoPoints = new List<IsoPointInfo>();

    /// <summary>
    /// Stops at the first target carrying a matching isolation point without looking past it;
    /// otherwise it recurses only into same-relationship links with Forwards false whose target has
    /// not been visited.
    /// </summary>
    private void FindIsoPoints(RelatedTo RI)
    {
        //Scan Targets Components
        IsolationPoint[] Isos = RI.Target.GetComponents<IsolationPoint>();
        foreach(IsolationPoint Iso in Isos)        
        {
            if (Iso.Relationship == RI.Relationship)
            {
                //Avoid Duplicates
                bool AlreadyListed = false;
                foreach(IsoPointInfo Exi in IsoPoints)
                {
                    if (Exi.G == RI.Target && Exi.Relationship == RI.Relationship)
                    {
                        AlreadyListed = true;
                        break;
                    }
                }
                if (AlreadyListed == false) IsoPoints.Add(new IsoPointInfo(RI.Relationship, RI.Target));

                return;
            }
        }

        //Non Isolation And Sane
        RelatedTo[] Rels = RI.Target.GetComponents<RelatedTo>();
        foreach (RelatedTo Rel in Rels)
        {
            //Scan Here Too!
            if (Rel.Relationship != RI.Relationship) continue;

            // The target is marked before recursing, so each object is expanded at most once per
            // Activate.
            if (Rel.Forwards == false && CyclePrevention.Contains(Rel.Target) == false)
            {
                CyclePrevention.Add(Rel.Target);

                FindIsoPoints(Rel);
            }
        }
    }

    private bool HasIsolationPoint(RelatedTo RI)
    {
        //Scan Tree
        RelatedTo[] Rels = RI.Target.GetComponents<RelatedTo>();
        foreach(RelatedTo Rel in Rels)
        {
            if (Rel.Relationship != RI.Relationship) continue;

            IsolationPoint[] Isos = Rel.Target.GetComponents<IsolationPoint>();
            foreach (IsolationPoint Iso in Isos)
            {
                if (Iso.Relationship == RI.Relationship) return true;
            }

            if (Rel.Forwards == false && CyclePrevention.Contains(Rel.Target) == false)
            {
                CyclePrevention.Add(Rel.Target);

                return HasIsolationPoint(Rel);
            }
        }

        return false;
    }

    private void ClearIsoPoints()
    {
        IsoPoints.Clear();
    }

    public override void Activate()
    {
        RelatedTo[] Rels = this.gameObject.GetComponents<RelatedTo>();
        CyclePrevention.Clear();
        IsoPoints.Clear();
        foreach(RelatedTo Rel in Rels)
        {
            FindIsoPoints(Rel);
        }
    }

    public override void Cancel()
    {
    }

    /// <summary>
    /// Matches the height DrawIt returns for its single label line.
    /// </summary>
    public override float TotalHeight()
    {
        return 12.0f;
    }

    public override float DrawIt(GUIStyle St)
    {
        string Status = "Isolated";
        foreach (IsoPointInfo IsoInfo in IsoPoints)
        {
            if (IsoInfo.IP.Status == IsolationPoint.IsoStatus.Unknown) Status = "Unknown";
            if (IsoInfo.IP.Status == IsolationPoint.IsoStatus.Active)
            {
                Status = "Not Isolated";
                break;
            }
        }

        GUI.Label(new Rect(12.0f, 0.0f, 200.0f, 15.0f), "Isolation Status: " + Status, St);
        
        return 12.0f;
    }
}
