/*
 * Highlights an object while Active is set. On the frame Active turns on, it swaps one material's
 * shader and blends in a clip. Every active frame, it pushes Colour and Scale into that material.
 * On the frame Active turns off, it stops the clip and restores the saved shader.
 */
using UnityEngine;

public class ObjectiveObject : MonoBehaviour {
    public AnimationClip Anim;
    public Shader ReplacementShader;
    public int MaterialIndex = 0;
    public bool Active;
    public Color Colour;
    private bool WasActive = false;
    private Shader BackupShader;
    [HideInInspector] public Alerter Alert;
    public float Scale = 1.1f;


    private void Start() {
        // Saved once so the inactive branch can put the original shader back; MaterialIndex must
        // be a valid index into the renderer's materials.
        BackupShader = GetComponent<Renderer>().materials[MaterialIndex].shader;
    }

    void Update() {
        if (Active) {
            // WasActive makes the shader swap and blend run once per activation rather than every
            // frame.
            if (!WasActive) {
                if (ReplacementShader != null) {
                    GetComponent<Renderer>().materials[MaterialIndex].shader = ReplacementShader;
                }
                if (Anim != null) {
                    // Play Looping Animation
                    GetComponent<Animation>().Blend(Anim.name);
                }

                WasActive = true;
            }
            GetComponent<Renderer>().materials[MaterialIndex].SetColor("_AlertColor", Colour);
            GetComponent<Renderer>().materials[MaterialIndex].SetFloat("_Amount", Scale);
        } else {
            if (WasActive) {
                if (Anim != null) {
                    GetComponent<Animation>().Stop(Anim.name);
                }
                // Runs even when no replacement was set, which leaves the shader as it was.
                GetComponent<Renderer>().materials[MaterialIndex].shader = BackupShader;
            }
            WasActive = false;
        }
    }

}
