using UnityEngine;

// Moves an asset to the ARDI site position "x,y[,z]" held by a live property
// (the "Position" variable the builder makes for assets placed with an '@' binding).
public class PositionResponse : MonoBehaviour, ISharedPropertyUser
{
    public string Property = "Position";

    private LatePropertyBinding Prop;

    void Start()
    {
        Prop = InteractionSystem.DependLate(gameObject, this, Property);
        if (Prop.OK)
        {
            PropertyUpdated();
        }
    }

    public void PropertyUpdated()
    {
        if (Prop == null || Prop.Prop == null)
        {
            return;
        }
        string[] Bits = Prop.Prop.Value.Split(',');
        if (Bits.Length < 2)
        {
            return;
        }
        Vector3 P = Vector3.zero;
        if (!float.TryParse(Bits[0], out P.x) || !float.TryParse(Bits[1], out P.y))
        {
            return;
        }
        if (Bits.Length > 2 && !float.TryParse(Bits[2], out P.z))
        {
            return;
        }
        Vector3 U = EnvironmentConstraints.ARDIToUnity(P);
        if (Bits.Length == 2)
        {
            U.y = transform.position.y;     // No height given: keep it
        }
        transform.position = U;
    }
}
