using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;

/* This is a simple little framework that is used to suggest a number of 
 * actions in order to instruct a user as to correct functioning of a virtual or augmented
 * space. This can be used by others to direct players towards certain objectives in
 * the absence of a networked 'teacher'. 
 */

[Serializable]
public class ObjectiveElement : IComparable<ObjectiveElement> {
    public string Name;                 // Name Of Objective
    public string ConditionProperty;    // Name of Property That Satisfies This Condition
    public string ConditionValue;       // Property Value (0/1) that Satisfies
    public GameObject Target;           // Target Object Of The Instruction
    public string Description;          // Label Objective
    public bool Label;                  // Should This Be A Visible Label?
    public int Sequence;                // Defines the Order or Objective Appearance
    public bool Lock;                   // Defines if this Objective is Locked
    [HideInInspector] public bool State;  // State of the Objective 
    [HideInInspector] public bool PreviousState; // Previous State of the Objective
    [HideInInspector] public SharedProperty Prop;   // For PropertyUpdates
    [HideInInspector] public Interaction Int; // Interaction
    [HideInInspector] public string InteractionName = string.Empty;

    public int CompareTo(ObjectiveElement other) {
        // Only Sequence is compared. Array.Sort is not stable, so elements with equal Sequence may
        // swap order.
        return Sequence.CompareTo(other.Sequence);
    }



}

public class Objective : MonoBehaviour, ISharedPropertyUser {
    public string Heading;
    public ObjectiveElement[] Objectives;
    public GUISkin Skin;
    public Shader DefaultShader;
    public float DefaultScale = 0.2f;
    public AnimationClip DefaultAnimation;
    public Color DefaultColour;
    private bool PreviouslyActive;
    private int LockedAt = -1;

	// Use this for initialization
	void Start () {
        foreach (ObjectiveElement O in Objectives) {
            O.Prop = InteractionSystem.Depend(gameObject,this,O.ConditionProperty);
        }
        PropertyUpdated();
	}


    void OnGUI() {
        // We don't render if we don't have a heading!
        if (Heading == string.Empty) {
            return;
        }

        if (Skin != null) {
            GUI.skin = Skin;
        }

        // The box grows 25 pixels per objective plus 30. For example, two objectives give a height
        // of 80.
        GUI.Box(new Rect(10, 20, 150, Objectives.Length * 25 + 30), string.Empty);
        GUIStyle HeadingStyle = GUI.skin.GetStyle("Header");
        GUI.Label(new Rect(10, 10, 150, 30), Heading, HeadingStyle);
        float YCount = 40;

        GUIStyle IncompleteStyle = GUI.skin.GetStyle("Incomplete");
        GUIStyle CompleteStyle = GUI.skin.GetStyle("Complete");

        // Display List of Incomplete Things
        foreach (ObjectiveElement O in Objectives) {
            // State true means the condition is not yet met, so it takes the Incomplete style.
            GUIStyle Style = IncompleteStyle;
            if (!O.State) {
                Style = CompleteStyle;
            }
            GUI.Label(new Rect(15, YCount+5, 140, 25), O.Name, Style);
            YCount += 25;
        }
    }

	// Update is called once per frame
	void Update () {
        if (Heading != string.Empty) {
            // Sorting and re-evaluation run once each time Heading turns non-empty, for example
            // after ProcessXML.
            if (!PreviouslyActive) {
                PreviouslyActive = true;
                // Re-Sort
                Array.Sort(Objectives);

                // Trigger Re-Eval
                PropertyUpdated();
            }
        } else {
            PreviouslyActive = false;
        }
	}


    public void PropertyUpdated() {
        if (Heading == string.Empty) {
            return;
        }
        // Process Current Objectives
        int CurrentSequence = Objectives[0].Sequence;
        bool TriggeredLabel = false;


        int Index = -1;
        bool Completed = true;
        foreach(ObjectiveElement O in Objectives) {
            Index++;
            // Every index up to and including the last completed locked objective is skipped from
            // then on. LockedAt only grows, because smaller indices are never reached.
            if (LockedAt >= Index) {
                continue;
            }

            if (O.Prop == null) {
                continue;
            }

            // Objectives run in Sequence groups. The walk stops at the first later group once the
            // current group has anything outstanding.
            if (O.Sequence != CurrentSequence) {
                // This Objective is In The Next Sequence
                if (TriggeredLabel) {
                    break;                    // Leave Loop Now If We Have Something To Display
                }
                CurrentSequence = O.Sequence;   
            }

            // If the value does not match the Value Expected
            if (O.Prop.Value != O.ConditionValue) {
                O.State = true;                 // State for Quest Completion
                // Check If The State Has Changed
                if (O.PreviousState != O.State) {
                    // This State Has Changed, We Need To Enable A Label
                    TriggeredLabel = true;      // We Have To Stop After This Sequential Element
                    // Now Enable A Label On The Object
                    ObjectiveObject Obj = O.Target.GetComponent<ObjectiveObject>();
                    if (Obj == null) {
                        // Add This To The Object so we can track state ETC.
                        Obj = O.Target.AddComponent<ObjectiveObject>();
                        Obj.ReplacementShader = DefaultShader;
                        Obj.Colour = DefaultColour;
                        Obj.Scale = DefaultScale;
                    }

                    if (Obj != null) {
                        if (O.Label) {
                            if (Obj.Alert == null) {
                                // Add Alerter
                                Obj.Alert = Obj.gameObject.AddComponent<Alerter>();
                                // The alert label falls back from Description to the Identity
                                // name, then to the object name.
                                if (O.Description != string.Empty) {
                                    Obj.Alert.Name = O.Description;
                                } else {
                                    // Try For Identity
                                    Identity I = Obj.gameObject.GetComponent<Identity>();
                                    if (I != null) {
                                        Obj.Alert.Name = I.Name;
                                    } else {
                                        Obj.Alert.Name = Obj.name;
                                    }

                                }
                            }
                        }

                        // Apply Material Shader
                        Obj.Active = true;


                        // Enable Alert (if Applicable)
                        if (Obj.Alert != null) {
                            Obj.Alert.State = Alerter.AlertState.Active;
                        }

                        TriggeredLabel = true;

                    }


                    
                    O.PreviousState = O.State;
                } else if (O.State) {
                    // An objective that was already outstanding also holds the walk at this group.
                    TriggeredLabel = true;
                }
                // Skipped objectives do not clear Completed, so locked or unbound ones count as
                // done.
                Completed = false;
            } else {
                // This Objective is Complete
                /* The State of this Objective has Changed
                  * and the object should have its Material
                  * restored to the DefaultMaterial */

                if (O.Lock) {
                    // Completing a locked objective stops it and every earlier index from being
                    // evaluated again.
                    LockedAt = Index;
                }

                O.State = false;
                if (O.PreviousState != O.State) {
                    ObjectiveObject Obj = O.Target.GetComponent<ObjectiveObject>();
                    if (Obj != null) {
                        Obj.Active = false;
                        // Disable Alert (if Applicable)
                        if (Obj.Alert != null) {
                            Obj.Alert.State = Alerter.AlertState.OK;
                        }

                    }
                    O.PreviousState = O.State;
                }
            }
        }

        // If An Objective in this Element Is Incomplete, Clear The Next Set
        if (TriggeredLabel) {
            foreach (ObjectiveElement O in Objectives) {
                if (O.Sequence > CurrentSequence) {
                    ObjectiveObject Obj = O.Target.GetComponent<ObjectiveObject>();
                    if (Obj != null) {
                        Obj.Active = false;

                        // Disable Alert (if Applicable)
                        if (Obj.Alert != null) {
                            Obj.Alert.State = Alerter.AlertState.OK;
                        }

                    }
                    O.State = true;
                }
            }
        }

        // Clear Objective If Finished
        if (Completed) {
            // An empty Heading stops both drawing and evaluation, and lets Update re-sort when a
            // new Heading arrives.
            Heading = string.Empty;
        }
    }

    public void LoadObjectives(string File) {
        ProcessXML("<objectives name=\"Open and Close\"><objective name=\"Open Door\" object=\"C2DoorA\" property=\"C2DoorA.Open\" value=\"1\" sequence=\"1\" interaction=\"Open Door\"/><objective name=\"Close Door\" object=\"C2DoorA\" property=\"C2DoorA.Open\" value=\"0\" sequence=\"2\" interaction=\"Close Door\"/></objectives>");


    }

    private void ProcessXML(string Content) {

        XmlDocument Doc = new XmlDocument();
        Doc.LoadXml(Content);


        List<ObjectiveElement> Elements = new List<ObjectiveElement>();
        XmlNodeList nlObjectives = Doc.GetElementsByTagName("objective");
        foreach (XmlNode node in nlObjectives) {
            ObjectiveElement Elem = new ObjectiveElement();
            // The name, object, property and value attributes are required. A missing one throws
            // from Attributes[...].Value.
            Elem.Name = node.Attributes["name"].Value;
            Elem.Target = GameObject.Find(node.Attributes["object"].Value);
            Elem.ConditionProperty = node.Attributes["property"].Value;
            Elem.ConditionValue = node.Attributes["value"].Value;
            
            try { 
                // A missing sequence attribute throws inside the try, and an unparsable one fails
                // TryParse. Either way, Sequence ends up 0.
                int.TryParse(node.Attributes["sequence"].Value, out Elem.Sequence);
            } catch {
                Elem.Sequence = 0;
            }
            Elem.State = false; // Assume Not Completed
            
            Elements.Add(Elem);
        }
        // This replaces the whole list. Label and Lock stay false for loaded objectives.
        Objectives = Elements.ToArray();
        foreach (ObjectiveElement O in Objectives) {
            O.Prop = InteractionSystem.Depend(gameObject,this,O.ConditionProperty);
        }
        // Setting Heading last makes the next Update sort and evaluate the new list.
        Heading = Doc.DocumentElement.Attributes["name"].Value;

    }


}
