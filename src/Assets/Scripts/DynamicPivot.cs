/*
 * Turns the object by a value-driven angle in one of two ways. When absolute is false it adds a
 * PivotResponse that rotates by amount about axis. Otherwise it adds an AbsoluteAngle that pitches
 * about axis against a world direction chosen by aroundaxis. Either component is recorded in
 * Internals and only runs while this behaviour is enabled.
 */
using UnityEngine;

public class DynamicPivot : DynamicBehaviour
{
    /*
     * 
     * equal
     *  amount
     *  axis
     *  invert
     * 
     * Rotates object accordingly to match a Ranking between
     * min and max input values
     * 
     * */

    public string amount = "45";
    public string axis = "0,0,1";
    public string invert = "0";
    public string absolute = "0";
    public string aroundaxis = "left";

    public override Created Apply()
    {
        // Takes the relative PivotResponse branch unless absolute parses as true.
        if (!ParseBool(this.absolute, string.Empty))
        {
            PivotResponse pr = gameObject.AddComponent<PivotResponse>();
            pr.amount = ParseFloat(this.amount, "amount", pr);
            pr.axis = ParseVector3(this.axis);
            pr.invert = ParseBool(this.invert, "invert", pr);

            this.Internals.Add(pr);

            OnlyActiveWhenEnabled(pr);
        }
        else
        {
            AbsoluteAngle ba = gameObject.AddComponent<AbsoluteAngle>();

            // Matching ignores case, and "left" and any unrecognised value, including an empty
            // string, both give ForwardDirection.left.
            switch (this.aroundaxis.ToLower())
            {
                case ("down"):
                    ba.World = AbsoluteAngle.ForwardDirection.down;
                    break;
                case ("up"):
                    ba.World = AbsoluteAngle.ForwardDirection.up;
                    break;
                case ("back"):
                    ba.World = AbsoluteAngle.ForwardDirection.backward;
                    break;
                case ("forward"):
                    ba.World = AbsoluteAngle.ForwardDirection.forward;
                    break;
                case ("right"):
                    ba.World = AbsoluteAngle.ForwardDirection.right;
                    break;
                case ("left"):
                default:
                    ba.World = AbsoluteAngle.ForwardDirection.left;
                    break;
            }

            ba.PitchApply = ParseVector3(this.axis);
            ba.RollApply = new Vector3(0, 0, 0);
            ba.Roll = 0;

            // Inverting negates the pitch axis rather than the angle, so axis 0,0,1 becomes 0,0,-1
            // and the same Pitch turns the other way.
            if (ParseBool(this.invert, string.Empty))
                ba.PitchApply = -ba.PitchApply;

            ba.Pitch = ParseFloat(this.amount, "Pitch", ba);

            this.Internals.Add(ba);

            OnlyActiveWhenEnabled(ba);
        }
       

        return new Created(Internals.ToArray());
    }
}
