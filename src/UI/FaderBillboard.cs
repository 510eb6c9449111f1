/*
 * Keeps a text panel placed against a followed transform and fades it by how directly the camera
 * faces it. Each frame Update looks up the main camera and registers once for the named shared
 * property. It then places and turns the panel and works out an opacity from the viewing angle,
 * which sets the material alpha and enables or disables the renderers. PropertyUpdated copies the
 * value of that property into the text.
 */
using UnityEngine;

public class FaderBillboard : MonoBehaviour, ISharedPropertyUser
{
    public MeshRenderer BG;
    public TextMesh Value;
	public string PropertyName = string.Empty;

    public Transform Follow;
    public string Title = string.Empty;
    public Vector3 Offset = new Vector3(1f, 0f, 0f);
    public Vector3 FacingDirection = new Vector3(1f, 0f, 0f);
    public Vector3 MaintainUpVector = new Vector3(0f, 1f, 0f);
    private Quaternion InitialObjectRotation = Quaternion.identity;

    float LastPerc = 0;
    SharedVariable V;
    float Amount;

    Camera Cam;
    
    /// <summary>
    /// Swaps the x and z of FacingDirection and Offset before Update first uses them, and starts
    /// both materials fully transparent.
    /// </summary>
    void Start()
    {
        float Temp = 0;
        Temp = FacingDirection.z;
        FacingDirection.z = FacingDirection.x;
        FacingDirection.x = Temp;

        Temp = Offset.z;
        Offset.z = Offset.x;
        Offset.x = Temp;

        float Perc = 0f;
        
         BG.material.SetColor("_TintColor", new Color(0, 0, 0, Perc * 0.5f));
        Value.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1, 1, 1, Perc));
    }
    
    void Update()
    {
        if (Cam == null)
        {
            Cam = Camera.main;
        }

		// Registers only once, when a name is set; PropertyUpdated reads V, so it needs this to
		// have run.
		if( V == null && PropertyName != string.Empty )
        {
            V = InteractionSystem.Depend(this.gameObject, this, PropertyName);
        }

        if (Follow != null)
        {
            Vector3 f = Follow.transform.TransformVector(FacingDirection);
            Vector3 FacingVectorNormalForm = f.normalized;
            // The transformed facing vector is divided by lossyScale component-wise, so the
            // followed object's scale does not stretch the distance.
            transform.position = Follow.transform.position + (Vector3.Scale(Follow.transform.TransformVector(FacingDirection), new Vector3((1f / Follow.transform.lossyScale.x), (1f / Follow.transform.lossyScale.y), (1f / Follow.transform.lossyScale.z))));
            transform.position = transform.position + (Offset - FacingDirection);

            // Builds an up vector at right angles to the facing direction that stays as close as
            // possible to MaintainUpVector.
            Vector3 PerpFacing = Vector3.Cross(FacingVectorNormalForm, MaintainUpVector);
            Vector3 newUp = Vector3.Cross(PerpFacing, FacingVectorNormalForm);
            transform.rotation = Quaternion.LookRotation(FacingVectorNormalForm, newUp.normalized);
        }

        // Angle is 0 when the camera looks straight at the panel's face, that is, when the two
        // forward vectors are opposite.
        float Angle = 180f - (Mathf.Acos(Vector3.Dot(Cam.transform.forward, transform.forward)) * Mathf.Rad2Deg);
        float Perc = 1f;
        if (Angle > 10)
        {
            // Full opacity up to 10 degrees, falling linearly to 0 at 30; at 20 degrees Perc is 1
            // - 10/20 = 0.5.
            Perc = 1f - ((Angle - 10) / (20));
        }

        

        // LastPerc changes only while Perc is positive, and the background alpha is always half
        // that of the text.
        if (Perc > 0 && Perc != LastPerc)
        {
            LastPerc = Perc;
            BG.material.SetColor("_TintColor", new Color(0, 0, 0, Perc*0.5f));
            Value.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(1, 1, 1, Perc));
        }
        
        // The renderers are only toggled when their state changes.
        if (Perc <= 0)
        {
            if (BG.enabled)
            {
                BG.enabled = false;
                Value.GetComponent<MeshRenderer>().enabled = false;
            }
        }
        else
        {
            if (!BG.enabled)
            {
                BG.enabled = true;
                Value.GetComponent<MeshRenderer>().enabled = true;
            }
        }



    }

    public void PropertyUpdated()
    {
        Value.text = V.AsString();
    }
}
