/*
 * Creates a Unity primitive, an empty object or a polygon mesh built from script-supplied points,
 * then positions, names and colours it. Begin does all the construction. If a Texture is named,
 * Begin requests it and leaves the step open; OnUpdate waits for the download, applies the image
 * to the object's material and calls Finished. Without a Texture the step finishes inside Begin.
 * GenerateMesh turns "x z" pairs into a flat polygon at y = 0 and, when Extrude is set, a second
 * ring at that height joined to the first by side quads. Cleanup destroys the created object.
 */
using UnityEngine;

public class scriptaddshape : ScriptStep {

    public string Shape;
    public string Points;
    public string Position;
    public string AttachTo;
    public string Color;
    public string Name;
    public string Extrude;
    public string Texture;
    public string Transparent ="false";
    public string TopAndBottom = "true";
    public string CopyRotation = "true";

    public Vector3[] vPolygon;
    public Vector3 vPosition;
    public GameObject oAttachTo;
    /// <summary>
    /// Created in Begin and assigned to the renderer. OnUpdate later edits the renderer's material
    /// rather than this field.
    /// </summary>
    public Material meshMaterial;


    public ScriptSystem2.ScriptResource TextureResource;

    GameObject theObject;


    public scriptaddshape()
	{}
	
	public override void Begin() {

        Debug.Log("Begin Adding Shape");

        // Without Shape the step ends immediately and nothing is created.
        if (Shape == null)
        { Finished(); return; }

        // Lowercasing lets "Cube" and "cube" both match. "polygon" selects GenerateMesh; every
        // other value goes to GetShape.
        Shape = Shape.ToLower();
        theObject = null;
        Vector3 vObjectPosition = Vector3.zero;
   

        if (Shape != null && Shape !="polygon")
        {
            Debug.Log("Getting Shape Primitive");
            theObject = GetShape(Shape);
               Debug.Log("Shape gotten "+(theObject != null ? theObject.name : "null"));
        }
        else if(Shape!=null && Shape=="polygon")
        {
            //call the generate mesh function
            theObject = GenerateMesh(Points, BoolActive(TopAndBottom));
            if (theObject == null)
            {
                Debug.Log("Error generating mesh, please check Points formatting");
            }

        }

        // If nothing was built, placement, naming and material are skipped, but the texture
        // request below still runs.
        if (theObject != null)
        {
            
            Debug.Log("Shape is legal " );

            theObject.AddComponent<ScriptedObject>();
            if (AttachTo != null)
            {
                oAttachTo = VEAssetHierarchy.Find(AttachTo,null);
                if (oAttachTo != null)
                {
                    theObject.transform.position = oAttachTo.transform.position;
                    theObject.transform.SetParent(oAttachTo.transform);
                    // Zeroing the local rotation after parenting gives the shape exactly the
                    // parent's rotation. Otherwise SetParent keeps its existing world rotation.
                    if (BoolActive(CopyRotation))
                    {
                        theObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    }
                    // Under a parent, Position is local; for example, "0,1,0" places the shape at
                    // (0, 1, 0) in the parent's local space.
                    if (Position != null)
                    {
                        string[] arrPos = Position.Split(',');
                        vPosition = new Vector3(float.Parse(arrPos[0]), float.Parse(arrPos[1]), float.Parse(arrPos[2]));
                        theObject.transform.localPosition = vPosition;
                       
                    }
                }
                else
                {
                    AlarmManager.AddError("Unable to locate asset: " + AttachTo, UnityEngine.Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                }
            }
            else if (Position != null)
            {
                Debug.Log("Position being set");
                string[] arrPos = Position.Split(',');
                vPosition = new Vector3(float.Parse(arrPos[0]), float.Parse(arrPos[1]), float.Parse(arrPos[2]));
                theObject.transform.position = vPosition;
            }

            if (Name != null)
            {
                Debug.Log("Setting the name ");
                theObject.name = Name;

            }

            string shName = "Standard";

            // The particle shader reads _TintColor instead of _Color, so the colour code below
            // chooses its property by this same flag.
            if (BoolActive(Transparent))
            {
                shName = "Particles/Alpha Blended";
            }
              meshMaterial = new Material(Shader.Find(shName));

            if (Color != null)
            {
                float r, g, b, a;

                //If value for alpha is omitted, the default is chosen (100% opaque)
                r = 1F;
                a = 1F;
                b = 1F;
                g = 1F;

                string[] colorComponents = Color.Split(',');

                // Colour applies only with three or more components, and alpha stays 1 without a
                // fourth, so "1,0,0" gives opaque red. Fewer components leave the new material's
                // default colour.
                if (colorComponents.Length > 2)
                {
                    r = float.Parse(colorComponents[0]);
                    g = float.Parse(colorComponents[1]);
                    b = float.Parse(colorComponents[2]);
                    if (colorComponents.Length > 3)
                    {
                        a = float.Parse(colorComponents[3]);
                    }

                    if (BoolActive(Transparent))
                    {
                        meshMaterial.SetColor("_TintColor", new Color(r, g, b, a));
                    }
                    else
                    {

                        meshMaterial.SetColor("_Color", new Color(r, g, b, a));
                    }
                }
            }
            // The empty shape has no MeshRenderer, so it gets no material.
            if (theObject.GetComponent<MeshRenderer>() != null) theObject.GetComponent<MeshRenderer>().material = meshMaterial;
            
          
        }


        if (Texture == null)
        {
            Finished();
        }
        else
        {
            // The step stays open; OnUpdate finishes it once this resource succeeds or fails.
            TextureResource = Parent.GetExternalResource(Texture);
        }
    }


    /// <summary>
    /// Only reached when Begin requested a Texture. On success, the image is copied into a new
    /// Texture2D of the same size and set as _MainTex on the renderer's material. A missing object
    /// or renderer skips that step, and Finished is still called.
    /// </summary>
    public override void OnUpdate()
    {
        if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.success)
        {


            Debug.Log("Downloading Texture");
            Texture2D tex2 = new Texture2D(TextureResource.Content.texture.width, TextureResource.Content.texture.height);
            TextureResource.Content.LoadImageIntoTexture(tex2);

            MeshRenderer texRenderer = theObject != null ? theObject.GetComponent<MeshRenderer>() : null;
            Material newMaterial = texRenderer != null ? texRenderer.material : null;
            if (newMaterial != null) newMaterial.SetTexture("_MainTex", tex2);
            Finished();

        }

        if (TextureResource.State == ScriptSystem2.ScriptResource.DownloadState.failed)
        {
            Debug.Log("Error: Failed to load Texture "+ Texture);
            Finished();
        }

    }

    /// <summary>
    /// The created object is destroyed before the base cleanup runs.
    /// </summary>
    public override void Cleanup()
    {
        if (theObject != null)
        {
            GameObject.Destroy(theObject);
        }
        base.Cleanup();

    }

    /// <summary>
    /// Maps a lowercase name to a new cube, sphere, cylinder or capsule primitive, or to a bare
    /// GameObject for "empty". Any other name gives null, which Begin treats as nothing created.
    /// </summary>
    GameObject GetShape(string shapeName)
    {
        shapeName = shapeName.ToLower();
        switch (shapeName)
        {
            case "cube":
                return UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Cube);
            case "sphere":
                return UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Sphere);
            case "cylinder":
                return UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            case "capsule":
                return UnityEngine.GameObject.CreatePrimitive(PrimitiveType.Capsule);
            case "empty":
                return new GameObject();
          
                default : return null;
        }
    }


    /// <summary>
    /// Points are comma-separated "x z" pairs, each split by one space; for example, "0 0,2 0,2 2,0
    /// 2" is a 2 by 2 square on the ground plane. Indices 0..N-1 are the base ring at y = 0,
    /// N..2N-1 are the extruded ring when Extrude is set, then four vertices follow per side. At
    /// least three points are needed because the winding test reads vertex 2.
    /// </summary>
    public GameObject GenerateMesh(string NewPoints, bool TopAndBottom = true)
    {
        GameObject newMesh = null;
       
        if (Points != null)
        {

            newMesh = new GameObject();
            newMesh.AddComponent<MeshRenderer>();
            MeshFilter objFilter = newMesh.AddComponent<MeshFilter>();

            
           // Polygon Points format
            string[] PointCoordinates = NewPoints.Split(','); 
            

            //vertices - for the sides, we need 4 verts.
            System.Collections.Generic.List<Vector3> newVertices = new System.Collections.Generic.List<Vector3>();
           //uv
            System.Collections.Generic.List<Vector2> newUV = new System.Collections.Generic.List<Vector2>();
            Vector2 tempUV = Vector2.zero;
            //for triangulation
            System.Collections.Generic.List<Vector2> Poly2DVert = new System.Collections.Generic.List<Vector2>(); 
            string[] pointNum;

            //floor or top singular vertices - polygon coordinates are expected as pseudo 3D
            for (int i = 0; i < PointCoordinates.Length; i++)
            {
                pointNum = PointCoordinates[i].Split(' ');
                newVertices.Add(new Vector3(float.Parse(pointNum[0]), 0, float.Parse(pointNum[1])));
                //for 2dtri
                Poly2DVert.Add(new Vector2(float.Parse(pointNum[0]), float.Parse(pointNum[1])));
                // Base UVs advance u by 0.5 per point at v = 0, and the extruded ring repeats them
                // at v = 1.
                newUV.Add(new Vector2(i / 2f, 0f));
              
            }

            //create a temp triangulator using our vertex points
            Triangulator triangulator = new Triangulator(Poly2DVert.ToArray());

            //the top of our figure, if extrude > 0
            float Extruding;
            if (Extrude != null)
            {
                Extruding = float.Parse(Extrude);
                for (int i = 0; i < PointCoordinates.Length; i++)
                {
                    pointNum = PointCoordinates[i].Split(' ');
                    newVertices.Add(new Vector3(float.Parse(pointNum[0]), Extruding, float.Parse(pointNum[1])));
                    newUV.Add(new Vector2(i / 2f, 1f));
                }
            }

            //for the triangles.
            System.Collections.Generic.List<int> newTriangles = new System.Collections.Generic.List<int>();


            int Counter = PointCoordinates.Length;
            // The first three points set the side winding. For "0 0,1 0,1 1", v1 = (-1,0,-1) and
            // v2 = (0,0,-1) give cross = (0,-1,0), so flip is true. Only the side quads use flip.
            Vector3 v1 = newVertices[0] - newVertices[2];
            Vector3 v2 = newVertices[1] - newVertices[2];
            Vector3 cross = Vector3.Cross(v1, v2);

            bool flip = false;
            if (cross.y < 0)
            {
                flip = true;
            }
            //create the top and bottom faces
            if (TopAndBottom)
            {
                // The triangulator works on the 2D x,z outline, and its indices match the base
                // ring's vertex indices because both lists were filled in the same order.
                int[] indices = triangulator.Triangulate();
                for (int i = 0; i < indices.Length; i++)
                {
                    newTriangles.Add(indices[i]);
                }


                //for the bottom indices.
                for (int i = 0; Extrude != null && i < indices.Length; i++)
                {
                    // Adding Counter moves each index onto the same point of the extruded ring, so
                    // the upper cap reuses the base triangulation with the same winding.
                    newTriangles.Add(indices[i] + Counter);
                }
            }


            //for the sides
            Vector3 prev = newVertices[0];
          
            float u = 0; // Keep track of the UV coordinates.

            // A side's U span is its edge length divided by the height, negated; an edge of length
            // 2 with Extrude 4 gives u_offset -0.5. An Extrude of "0" makes this factor infinite.
            float extrudeValue = Extrude != null ? (1f) / float.Parse(Extrude) : 0f;

            // Builds one quad per edge, from point i to the next point op, wrapping from the last
            // point to 0. The corners are copied into fresh vertices (base i, base op, top op, top
            // i), so each side gets its own UVs and unshared normals; n is the first copy's index.
            for (int i = 0; Extrude != null && i < Counter; i ++)
               {
                int op = i + 1;
                if (op >= Counter)
                {
                    op = 0;
                }
                int n = newVertices.Count;
                float u_offset;
                u_offset = ((newVertices[op] - newVertices[i]).magnitude) * -extrudeValue;

                newVertices.Add(new Vector3(newVertices[i].x, newVertices[i].y, newVertices[i].z));
                newUV.Add(new Vector2(u, 0f));


                newVertices.Add(new Vector3(newVertices[op].x, newVertices[op].y, newVertices[op].z));
                newUV.Add(new Vector2(u + u_offset, 0f));

                newVertices.Add(new Vector3(newVertices[op + Counter].x, newVertices[op + Counter].y, newVertices[op + Counter].z));
                newUV.Add(new Vector2(u + u_offset, 1f));

                newVertices.Add(new Vector3(newVertices[i + Counter].x, newVertices[i + Counter].y, newVertices[i + Counter].z));
                newUV.Add(new Vector2(u, 1f));


                // U accumulates along the perimeter, so the texture continues from one side onto
                // the next.
                u += u_offset; // Move UV coordinates


                 // Both branches make the same two triangles over n..n+3 in opposite vertex order,
                 // so flip reverses which face of the quad is the front.
                 if (flip)
                {
                    newTriangles.Add(n); //0
                    newTriangles.Add(n + 2); //1
                    newTriangles.Add(n + 1); //2

                    newTriangles.Add(n + 2); //3
                    newTriangles.Add(n); //4
                    newTriangles.Add(n + 3); //5
                }
                else
                {
                    newTriangles.Add(n); //0
                    newTriangles.Add(n + 1);//1
                    newTriangles.Add(n + 2); //2 first triangle: bottom left, top right, top left (in-order)

                    newTriangles.Add(n + 2); //3
                    newTriangles.Add(n + 3); //4
                    newTriangles.Add(n);//5 // second triangle: top right, bottom left, bottom right
                }

            }
            
            // UVs are added in step with vertices (N base, N top, 4 per side), so both lists have
            // equal length. Normals are recalculated from the triangles, which is why the sides
            // have their own vertices.
            objFilter.mesh.SetVertices(newVertices);
            objFilter.mesh.SetUVs(0, newUV);
            objFilter.mesh.SetTriangles(newTriangles, 0);
            objFilter.mesh.RecalculateBounds();
            objFilter.mesh.RecalculateTangents();
            objFilter.mesh.RecalculateNormals();

        }

        return newMesh;
    }
}
