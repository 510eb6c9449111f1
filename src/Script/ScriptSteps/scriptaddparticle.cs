/*
 * Script step that spawns one of four particle prefabs and places it relative to a named asset.
 * Begin loads the prefab from Resources and marks it with ScriptedObject. It parses
 * comma-separated position, rotation, scale and colour strings into offsets, places the particle
 * at the target plus offset, and can attach a FollowPosition so the particle tracks the target.
 * The particle is then parented under Dynamic Object Base. Finished is called at the end whichever
 * branch runs.
 */
using UnityEngine;

public class scriptaddparticle : ScriptStep
{
    public string Target;
    public string ParticleType;
    public string Position;
    public string Rotation;
    public string Scale;
    public string Color;
    public string Name;
    public string Speed = "4";
    public string Follow = "true";

    Vector3 OffSet = Vector3.zero;
    Vector3 RotOffSet = Vector3.zero;
    Vector3 ScaleOffSet = Vector3.one;
    GameObject particle;

    public override void Begin()
    {
        base.Begin();
        GameObject ParentObject = GameObject.Find("Dynamic Object Base");

        Debug.Log("Creating Particle");
        // Only these four names are accepted, compared in lower case. Any other type logs an error
        // and spawns nothing.
        if (ParticleType.ToLower() == "particle_gas" || ParticleType.ToLower() == "particle_liquid" || ParticleType.ToLower() == "particle_solid" || ParticleType.ToLower() == "particle_intake")
        {
            Debug.Log("Instantiating Particle");
            try
            {
                // A missing resource makes Instantiate fail. The exception is caught and particle
                // stays null, so the else branch logs that the prefab was not found.
                particle = (GameObject)Object.Instantiate(Resources.Load("prefabs/particle_prefabs/" + ParticleType));
            }
            catch
            {
                Debug.Log("Failed to get particle prefab resource");
            }
            if (particle != null)
            {
                particle.AddComponent<ScriptedObject>();

                Debug.Log("Particle Instantiated");
                GameObject T = VEAssetHierarchy.Find(Target, null);

                //building position offset
                if (Position != null && Position.Contains(","))
                {
                    string[] split = Position.Split(',');
                    // Only the first three parts are used and extra parts are ignored. For
                    // example, "0,1.5,0" gives an offset of (0,1.5,0), while "1,2" logs a format
                    // error and keeps the zero offset.
                    if (split.Length > 2)
                    {
                        OffSet = new Vector3(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
                    }
                    else { Debug.Log("Error: Position not in correct format."); }
                }

                //building rotation offset
                if (Rotation != null && Rotation.Contains(","))
                {
                    string[] split = Rotation.Split(',');
                    if (split.Length > 2)
                    {
                        // The rotation string is read as Euler angles in degrees and applied later
                        // through Transform.Rotate.
                        RotOffSet = new Vector3(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
                    }
                    else { Debug.Log("Error: Rotation not in correct format."); }
                }

                //building scale offset
                if (Scale != null && Scale.Contains(","))
                {
                    string[] split = Scale.Split(',');
                    if (split.Length > 2)
                    {
                        // If Scale is absent or malformed, the scale stays at Vector3.one.
                        ScaleOffSet = new Vector3(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
                    }
                    else { Debug.Log("Error: Scale not in correct format."); }
                }

                //building color modifier
                if (Color != null && Color.Contains(","))
                {
                    string[] split = Color.Split(',');
                    if (split.Length > 2)
                    {
                        ParticleSystem main = particle.GetComponentInChildren<ParticleSystem>();
                        // MainModule is a struct, but setting its properties writes through to the
                        // particle system itself.
                        var mm = main.main;
                        // The start colour always has full alpha, because a fourth value is only
                        // applied to the renderer material below.
                        mm.startColor = new Color(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
                        ParticleSystemRenderer rend = particle.GetComponentInChildren<ParticleSystemRenderer>();
                        // The simulation speed is set only inside this colour branch, so Speed has
                        // no effect unless a valid Color string is given.
                        mm.simulationSpeed = ParseFloat(Speed);

                        if (rend != null) //building color modifier for mist
                        {
                            if (split.Length > 3) //fourth value is the alpha
                                rend.material.color = new Color(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]), float.Parse(split[3]));
                            else //no alpha
                                rend.material.color = new Color(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]));
                        }

                    }
                    else { Debug.Log("Error: Color not in correct format."); }
                }


                //checking for target, correcting start position
                if (T != null)
                {
                    Debug.Log("Target Object Found, parenting new " + ParticleType + " to " + Target);
                    // The offset is added along world axes and is not rotated by the target's
                    // orientation. For example, a target at (10,0,5) with Position "0,2,0" places
                    // the particle at (10,2,5).
                    particle.transform.position = T.transform.position + OffSet;
                }
                else
                {
                    Debug.Log("Target Object Not Found, new " + ParticleType + " set to global positioning");
                    AlarmManager.AddError("Unable to locate asset: " + Target, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                    // Without a target, the position offset becomes the absolute world position.
                    particle.transform.position = OffSet;
                }

                //adding name
                if (Name != null)
                    particle.name = Name;

                //adding scale and rotation offset
                particle.transform.localScale = ScaleOffSet;
                // Rotate with a Vector3 turns the particle in its own local space, after scale has
                // been set.
                particle.transform.Rotate(RotOffSet);

                // Following is only set up when the target exists and Follow parses as true.
                if (T != null && ParseBool(Follow))
                {
                    FollowPosition p = particle.AddComponent<FollowPosition>();
                    p.ToFollow = T.transform;
                    // Because the particle is already placed, this equals the position offset, for
                    // example (0,2,0).
                    p.Offset = particle.transform.position - T.transform.position;

                    //experimental rotation components of follow
                    p.Rotation = true;
                    // Records the particle's world rotation after the rotation offset has been
                    // applied.
                    p.ROffset = particle.transform.rotation.eulerAngles;
                }
                //parent new object to dynamic object base
                particle.transform.SetParent(ParentObject.transform);

            }
            else
            {
                Debug.Log("Error: prefab not found");
            }
        }
        else
        {
            Debug.Log("Error: Incorrect particle type specified");
        }
        // Reached on every branch, so the step never waits across frames.
        Finished();
    }
}
