/*
 * Labels the energy isolation points found upstream of this object when it is interacted with, and
 * removes the labels on escape. Interact walks each backward relation through FindIsoPoints, which
 * follows the chain of same-named backward relations and stops each branch at the first object
 * with a matching IsolationPoint. CyclePrevention is shared across all of these walks. Each point
 * found gets a green Alerter on the overlay; when none are found, this object gets a single red
 * one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Show any energy isolation points this component can find
/// </summary>
public class ShowIsolation : Interaction, EscapableAction
{
    /// <summary>
    /// Loaded lazily by HasIsolationPoint.
    /// </summary>
    private RelationshipDetails RD = null;
    /// <summary>
    /// Objects already entered by FindIsoPoints. It is cleared once before the search, so an object
    /// reachable through two relations is walked only once.
    /// </summary>
    private List<GameObject> CyclePrevention = new List<GameObject>();

    /// <summary>
    /// Holds at most one entry per object and relationship pair, which FindIsoPoints checks before
    /// adding.
    /// </summary>
    private List<IsoPointInfo> IsoPoints = new List<IsoPointInfo>();

    private class IsoPointInfo
    {
        public GameObject G;
        public string Relationship;
        public Identity I;
        public IsoPointInfo(string Rel, GameObject GO)
        {
            G = GO;
            Relationship = Rel;
            I = GO.GetComponent<Identity>();
        }
    }

    /// <summary>
    /// Interact
    /// </summary>
    /// <param name="I">Interactor</param>
    public override void Interact(Interactor I)
    {
        RelatedTo[] _Colln = gameObject.GetComponents<RelatedTo>();
        List<string> _RelStrings = new List<string>();
        for (int Lim1 = 0; Lim1 < _Colln.Length; Lim1++)
        {
            if (!_RelStrings.Contains(_Colln[Lim1].Relationship))
            {
                CyclePrevention.Clear();
                if (HasIsolationPoint(_Colln[Lim1]))
                    _RelStrings.Add(_Colln[Lim1].Relationship);
            }
        }
        _RelStrings.Sort();
        CyclePrevention.Clear();
        IsoPoints.Clear();
        // Only backward relations are walked, so the search runs upstream.
        foreach(RelatedTo R in _Colln)
        {
            if(!R.Forwards)
            {
                FindIsoPoints(R);
            }
        }
        AlertOverlayCamera _Overlay = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
        // The overlay is created on the core object if it is missing.
        if (_Overlay == null)
            _Overlay = DataCore.GetCore().gameObject.AddComponent<AlertOverlayCamera>();
        Debug.Log("Located " + IsoPoints.Count + " Isolation Points!");
        if(IsoPoints.Count == 0)
        {
            Alerter _Alert_Fail = gameObject.AddComponent<Alerter>();
            _Alert_Fail.Name = "No Isolation Points";
            _Alert_Fail.State = Alerter.AlertState.Active;
            _Alert_Fail.Colour = Color.red;
            _Alert_Fail.EvenWhenDisabled = true;
            _Overlay.AddAlerter(_Alert_Fail);
        }
        else
        {
            foreach (IsoPointInfo IsoPoint in IsoPoints)
            {
                Alerter _Alert_Point = IsoPoint.G.AddComponent<Alerter>();
                _Alert_Point.Name = IsoPoint.Relationship + " Isolation Point";
                _Alert_Point.State = Alerter.AlertState.Active;
                _Alert_Point.Colour = Color.green;
                _Alert_Point.EvenWhenDisabled = true;
                _Overlay.AddAlerter(_Alert_Point);
            }
        }
        Escapable.AddEscapable(this, true);
    }

    /// <summary>
    /// Records RI's target and returns if the target has an IsolationPoint for RI's relationship.
    /// Otherwise it recurses through the target's unvisited backward relations with the same name.
    /// For A&lt;-B&lt;-C with a point on C, B has none, so the walk continues to C and records it.
    /// </summary>
    private void FindIsoPoints(RelatedTo RI)
    {
        IsolationPoint[] _Colln = RI.Target.GetComponents<IsolationPoint>();
        foreach(IsolationPoint P in _Colln)
        {
            if (P.Relationship == RI.Relationship)
            {
                bool IsPresent = false;
                foreach (IsoPointInfo IPI in IsoPoints)
                {
                    if(IPI.G == RI.Target && IPI.Relationship == RI.Relationship)
                    {
                        IsPresent = true;
                        break;
                    }
                }
                if (!IsPresent)
                    IsoPoints.Add(new IsoPointInfo(RI.Relationship, RI.Target));
                return;
            }
        }
        RelatedTo[] _Colln2 = RI.Target.GetComponents<RelatedTo>();
        foreach(RelatedTo R in _Colln2)
        {
            if (R.Relationship != RI.Relationship)
                continue;
            if (!R.Forwards && !CyclePrevention.Contains(R.Target))
            {
                CyclePrevention.Add(R.Target);
                FindIsoPoints(R);
            }
        }
    }

    /// <summary>
    /// Returns the Energy flag of the first RelDetail whose name matches, or false if no RelDetail
    /// matches.
    /// </summary>
    private bool HasIsolationPoint(RelatedTo RI)
    {
        if (RD == null)
            RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
        foreach(RelDetail RD2 in RD.Relationships)
        {
            if(RD2.Name == RI.Relationship)
            {
                return RD2.Energy;
            }
        }
        return false;
    }
    
    private void ClearIsoPoints()
    {
        AlertOverlayCamera _Overlay = DataCore.GetCore().GetComponent<AlertOverlayCamera>();
        foreach (IsoPointInfo IsoPoint in IsoPoints)
        {
            Alerter _Alert = IsoPoint.G.GetComponent<Alerter>();
            if (_Overlay != null)
                _Overlay.RemoveAlerter(_Alert);
            Destroy(_Alert);
        }
        if (_Overlay != null)
            _Overlay.Clear();
        IsoPoints.Clear();
    }

    /// <summary>
    /// Used internally!
    /// </summary>
    public void Escaped()
    {
        // Cleanup errors are swallowed so that the component always unregisters from Escapable.
        try
        {
            ClearIsoPoints();
        }
        catch
        {

        }
        Escapable.RemoveEscapable(this);
    }
}
