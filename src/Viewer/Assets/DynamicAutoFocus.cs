/*
 * Registers this object with the AutoFocusRegister on the core object. The register is created
 * there on first use, and later calls reuse it.
 */
using UnityEngine;

public class DynamicAutoFocus : DynamicBehaviour
{
    override public Created Apply()
    {
        AutoFocusRegister AFR = DataCore.GetCore().GetComponent<AutoFocusRegister>();

        // singleton subsystem for autoregistration
        if (AFR == null)
        {
            AFR = DataCore.GetCore().AddComponent<AutoFocusRegister>();
        }

        AFR.Register(gameObject);

        return new Created(Internals.ToArray());
    }

}
