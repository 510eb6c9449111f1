/*
 * Turns one elbow toward a target each late frame by blending from a start rotation toward an aim
 * rotation, using AnimState as the fraction from 0 to 1. SetTarget fills Target first and queues
 * any later target in NextTarget. LateUpdate raises AnimState while pointing with the animator
 * idle, and lowers it otherwise. Once the blend completes, the queued target replaces Target, and
 * a change of arm waits until the queue is empty and no clip plays.
 */
using System;
using UnityEngine;

/// <summary>
/// Handles the rotation of a pointing arm towards a target, with some smoothing to make the animation a little nicer
/// Also handles some basic conflict resolution
/// </summary>
public class DynamicPoint : MonoBehaviour
{

    public GameObject Target;
    private GameObject CurrentTarget;
    private Boolean Adjusting = false;

    public Arm PointingArm = Arm.Left;
    public Arm CurrentPointingArm = Arm.Left;

    public GameObject LeftElbow;
    public GameObject RightElbow;

    public TrixBehaviour TrixBot;

    public Boolean IsPointing;

    public float AnimState;

    public Boolean Animating;

    private GameObject ChosenArm;

    public float Speed = 1.0f; // This is a multiplier for the animation speed


    public Quaternion StartRot;
    public Quaternion EndRot;

    public GameObject NextTarget;

    private Boolean NewTarget = false;

    public enum Arm { Left, Right}
    // Use this for initialization
    void Start()
    {


        if (TrixBot == null)
        {
            TrixBot = GetComponent<TrixBehaviour>();
        }
        if (CurrentPointingArm == Arm.Left)
        {
            ChosenArm = LeftElbow;
        }
        else
        {
            ChosenArm = RightElbow;
        }

        StartRot = ChosenArm.transform.rotation;
        EndRot = ChosenArm.transform.rotation;
        
        
    }

    public void SetTarget(GameObject T)
    {
        if(Target == null)
            {
                Target = T;                
            }
        else
            {
                NextTarget = T;

            }

        // AnimState is reset only for the arm already in use, so the blend restarts from zero; a
        // pending arm change resets it in LateUpdate instead.
        if (CurrentPointingArm == PointingArm)
        {
            AnimState = 0;
        }
    }

   

    // Update is called once per frame
    void LateUpdate()
    {

        if (TrixBot.AnimatorIsPlaying())
        {
            Animating = true;
        }
        else
        {
            Animating = false;
        }
        if (CurrentPointingArm == Arm.Left)
        {
            ChosenArm = LeftElbow;
        }
        else
        {
            ChosenArm = RightElbow;
        }

        StartRot = ChosenArm.transform.rotation;
        EndRot = StartRot;

        // With a queued target the blend runs from the old target's direction to the new one, so
        // an AnimState of 0.5 aims halfway between them.
        if (NextTarget != null)
        {

            StartRot = Quaternion.LookRotation(Target.transform.position - ChosenArm.transform.position, Vector3.up);
            EndRot = Quaternion.LookRotation(NextTarget.transform.position - ChosenArm.transform.position, Vector3.up);
            
        }
        else if (Target != null)
        {
            EndRot = Quaternion.LookRotation(Target.transform.position - ChosenArm.transform.position, Vector3.up);            
        }

        Quaternion LERPer = StartRot;


        if (IsPointing  && !Animating && CurrentPointingArm == PointingArm)       
        {
            if (AnimState < 1)
            {
                // With Speed 1 a full blend takes about one second of frames; Speed 2 takes half
                // that.
                AnimState = AnimState + (Time.deltaTime * Speed);
            }
            else
            {
                AnimState = 1;
                if (NextTarget != null)
                {
                    Target = NextTarget;
                }
            }
        }
        else
        {
            StartRot = ChosenArm.transform.rotation;
            if (AnimState > 0)
            {
                AnimState = AnimState - (Time.deltaTime * Speed);
            }
            else {
                // Targets are cleared only on the frame AnimState first drops below zero, not
                // while it already rests at zero, so a target set while idle is kept.
                if (AnimState < 0)
                {
                    NextTarget = null;
                    if (!IsPointing)
                    {
                        Target = null;
                    }
                }
                AnimState = 0;
            }
        }

        LERPer = Quaternion.Lerp(StartRot, EndRot, AnimState);

        ChosenArm.transform.rotation = LERPer;

        // The swap to the requested arm happens only when nothing is queued and no clip plays, and
        // AnimState 0 makes the new elbow start its blend fresh.
        if (CurrentPointingArm != PointingArm && (NextTarget == null) && !Animating)
        {
            CurrentPointingArm = PointingArm;
            AnimState = 0;
        }
    }
}
