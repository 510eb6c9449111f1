/*
 * Reads ASCII PLY data, either from a file in the streaming assets folder or from a byte buffer,
 * and turns its vertices and triangles into Unity meshes. Every loader walks the same fixed header
 * layout and records each vertex property's name and type in headerOrder. It uses that order to
 * fill per-vertex position, normal, UV and color lists, then reads three-index faces. generateMesh
 * hands one shared-vertex mesh to the MeshFilter on this object. The generateMeshSeparate variants
 * copy each triangle corner into chunks of at most threshold vertices, put each chunk on a new
 * child GameObject and leave the last one in obj. Start must run first: it sets the static
 * Instance used by GetMesh and fills mf and mr, which generateMesh needs.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>
/// Settings live in public fields (meshName, fileName, threshold, mat), which the overloads
/// overwrite before they delegate to the parsing methods. All parsing state is held in locals, so
/// each load starts from empty lists and leaves nothing behind except the meshes and GameObjects it
/// creates.
/// </summary>
public class importPLY : MonoBehaviour
{
    //In this class I assume tri-order is correct and I simply populate the tri array with the "ideal" tri-order
    //This is the reverse of the usual process of reading the tri data how it is, then flipping the normals (with verticies and tris) accordingly.
    public enum property
    {
        /// <summary>
        /// These are the vertex attributes toCoordinate can recognize. The PLY names red, green,
        /// blue and alpha map to r, g, b and a. Any other name maps to unknown, and the vertex
        /// loops read past that column without storing its value.
        /// </summary>
        x,
        y,
        z,
        nx,
        ny,
        nz,
        s,
        t,
        r,
        g,
        b,
        a,
        unknown
    };
    public enum propertyType
    {
        /// <summary>
        /// Only float and uchar columns are read. Any other PLY type, such as double or int,
        /// becomes unknown, and the vertex loops skip its column without parsing it.
        /// </summary>
        Float,
        Uchar,
        unknown
    };
    /// <summary>
    /// Holds one header entry: which attribute a column fills and how its text is parsed. Its index
    /// in headerOrder equals the token index of that column on every vertex line.
    /// </summary>
    public class Property
    {
        public property prop;
        public propertyType propType;
      
    }
    /// <summary>
    /// Names the Mesh built by generateMesh. In the split loaders it becomes the prefix of each
    /// chunk GameObject's name.
    /// </summary>
    public string meshName = "defaultMesh";
    /// <summary>
    /// The file loaders resolve this against Application.streamingAssetsPath. The byte-buffer
    /// loader ignores it.
    /// </summary>
    public string fileName = "spheres.ply";

    /// <summary>
    /// Assigned in Start; GetMesh dereferences it, so calling GetMesh before any importer's Start
    /// has run throws NullReferenceException. With several importers in a scene, the one whose
    /// Start ran last is used.
    /// </summary>
    public static importPLY Instance;
    /// <summary>
    /// This is the largest vertex count one chunk mesh may have in the split loaders. It must be
    /// divisible by 3 so that no triangle straddles two chunks: 64998 = 3 × 21666. It also stays
    /// below 65535, the vertex limit of Unity's default 16-bit mesh index format.
    /// </summary>
    public int threshold = 64998;

    /// <summary>
    /// Taken or added in Start. Only generateMesh writes to these two components; the split loaders
    /// create their own on each child.
    /// </summary>
    MeshFilter mf;
    MeshRenderer mr;

    /// <summary>
    /// Assigned to the renderer of every mesh built, whether whole or chunked.
    /// </summary>
    public Material mat;
    /// <summary>
    /// The split loaders reassign this for every chunk they create, so after a call it refers to
    /// the last chunk, the one ending at perTris.Count. GetMesh returns it.
    /// </summary>
    public GameObject obj;
    /// <summary>
    /// Must run before any loader is used: it publishes this instance for GetMesh and makes sure mf
    /// and mr are non-null, adding each component when the GameObject lacks it.
    /// </summary>
    void Start ()
    {
        Instance = this;
        mf = GetComponent<MeshFilter>();
        mr = GetComponent<MeshRenderer>();

        //create mesh and mesh renderer components just in case you didn't attach them initially
        if (mf == null)
        {
            mf = gameObject.AddComponent<MeshFilter>();
        }

        if (mr == null)
        {
            mr = gameObject.AddComponent<MeshRenderer>();
        }
    }
    /// <summary>
    /// Entry point for callers that hold PLY bytes: it parses them with the instance's threshold
    /// and returns the last chunk object. The bool result is discarded, so when parsing returns
    /// false this returns whatever obj held before the call, which may be null.
    /// </summary>
    public static GameObject GetMesh(byte[] buffer)
    {
        Instance.generateMeshSeparate(Instance.threshold, buffer);

        return Instance.obj;
    }
    /// <summary>
    /// Stores the name and file in fields, where they persist for later calls, then loads from
    /// streaming assets split into chunks of separation vertices.
    /// </summary>
    public bool generateMeshSeparate(string name, string fname, int separation)
    {
        meshName = name;
        fileName = fname;

        return generateMeshSeparate(separation);
    }
    /// <summary>
    /// Stores name and file like the overload above, but builds one unsplit mesh on this object's
    /// own MeshFilter.
    /// </summary>
    public bool generateMesh(string name, string fname)
    {
        meshName = name;
        fileName = fname;

        return generateMesh();
    }
    /// <summary>
    /// Keeps the current fileName and only renames the mesh before loading it whole.
    /// </summary>
    public bool generateMesh(string name)
    {
        meshName = name;
        
        return generateMesh();
    }
    /// <summary>
    /// Buffer form of the split loader: it applies the same header rules, vertex and face parsing
    /// and chunking as the file form below, but reads from a MemoryStream over MemBuffer. Failed
    /// checks log a message and return false; malformed numbers, bad indices or truncated text
    /// throw instead.
    /// </summary>
    public bool generateMeshSeparate(int threshold, byte[] MemBuffer)
    {
        //In this class I assume tri-order is correct and I simply populate the tri array with the "ideal" tri-order
        //This is the reverse of the usual process of reading the tri data how it is, then flipping the normals (with verticies and tris) accordingly.
        if (threshold % 3 != 0)
        {
            Debug.Log("Error: Vertex separation threshold must be a multiple of 3");
            return false;
        }

        // These flags are set during header parsing when a property name suggests the attribute.
        // They decide which per-vertex lists get filled and which mesh channels are set on every
        // chunk.
        bool normals = false;
        bool uvs = false;
        bool colors = false;

        Mesh m = new Mesh();
        m.name = meshName;

        int numVerts = 0;

        // Indexed by PLY vertex number. Each optional list is filled only when its flag is set,
        // and when set it has the same length as perVertices.
        List<Vector3> perVertices = new List<Vector3>();
        List<Vector3> perNormals = new List<Vector3>();
        List<Vector2> perUVs = new List<Vector2>();
        List<Color> perColors = new List<Color>();

        int numTris = 0;

        // Flat list of face corner indices, three per triangle, in file order. Its length is
        // always numTris × 3 once parsing finishes.
        List<int> perTris = new List<int>();

        // Holds one entry per vertex property line, in header order; column j of a vertex line is
        // interpreted through headerOrder[j].
        List<Property> headerOrder = new List<Property>();

        //Start reading the ply file, first couple if(!) blocks are just checks to make sure we are parsing a correct file

        //also there is probably a smarter way to do this with less assumptions made for the header

        string delimitter = " "; //downside of using stream reader is that the space delimitter is static

        string line;

        string[] linechunk;

        //Read the memory buffer
        MemoryStream IOS = new MemoryStream(MemBuffer);
        // StreamReader decodes the bytes as UTF-8 unless a byte order mark names another encoding.
        StreamReader reader = new StreamReader(IOS);
        // Disposes the MemoryStream on every exit path, including the early false returns.
        using (IOS)
        {
            //Find and parse the header
            line = reader.ReadLine();

            //Check header for the proper format
            if (!line.Contains("ply"))
            {
                Debug.Log("Error: File is not of proper ply format");
                return false;
            }

            Debug.Log("File is proper ply format");

            line = reader.ReadLine();
            if (!line.Contains("ascii"))
            {
                Debug.Log("Error: File is not of proper ascii format");
                return false;
            }

            Debug.Log("File is proper ascii format");

            // The third line is logged and discarded without inspection, whatever it holds.
            line = reader.ReadLine();
            Debug.Log("Skpping - " + line);

            // For a line such as element vertex 8, the third token gives numVerts = 8. The element
            // name in the second token is not checked, and a non-integer count makes int.Parse
            // throw.
            line = reader.ReadLine();
            linechunk = line.Split(delimitter.ToCharArray());
            if (linechunk[0] == "element")
            {
                numVerts = int.Parse(linechunk[2]);
                Debug.Log(numVerts + " vertices found");
            }
            else
            {
                Debug.Log("Error: num vertices not found");
                return false;
            }
            // Reads property lines until one lacks the word property. That line, normally element
            // face N, stays in line for the face count below. ReadLine returns null at end of
            // stream, so a header that ends here throws NullReferenceException rather than
            // returning false.
            while ((line = reader.ReadLine()).Contains("property"))
            {
                linechunk = line.Split(delimitter.ToCharArray());
                if (linechunk[0] == "property")
                {
                    //Check to see if which vertex properties are included like normals and uv's
                    if (!normals)
                    {
                        // These are substring tests on the property name. Any name containing nx,
                        // ny or nz turns normals on, even when only one component is declared; the
                        // missing components stay 0.
                        if (linechunk[2].Contains("nx") ||
                            linechunk[2].Contains("ny") ||
                            linechunk[2].Contains("nz"))
                        {
                            normals = true;
                            Debug.Log("Normals property found, setting normals to true");
                        }
                    }
                    if (!uvs)
                    {
                        // Also substring tests, so any property name containing the letter s or t
                        // turns UVs on, not only the exact names s and t.
                        if (linechunk[2].Contains("s") ||
                            linechunk[2].Contains("t"))
                        {
                            Debug.Log("UV property found, setting uvs to true");
                            uvs = true;
                        }
                    }
                    if (!colors)
                    {
                        // Any one of the four channel names turns colors on. Channels absent from
                        // the file keep the defaults that curColor starts with below.
                        if (linechunk[2].Contains("red") ||
                            linechunk[2].Contains("green") ||
                            linechunk[2].Contains("blue") ||
                            linechunk[2].Contains("alpha"))
                        {
                            Debug.Log("Color property found, setting colors to true");
                            colors = true;
                        }
                    }

                    //Add a new property with a type and coordinate, we will use this order to parse every vertex

                    headerOrder.Add(toCoordinate(linechunk[1], linechunk[2]));
                }
                else
                {
                    // Reached when a line contains property somewhere but does not start with it.
                    // For example, a leading space splits into an empty first token.
                    Debug.Log("Error: File does not have the appropriate properties");
                    return false;
                }
            }

            //Look for the # of poly data for the mesh

            linechunk = line.Split(delimitter.ToCharArray());
            // For example, element face 12 yields numTris = 12. As with the vertex count, the
            // element name itself is not checked.
            if (linechunk[0] == "element")
            {
                numTris = int.Parse(linechunk[2]);
                Debug.Log(numTris + " tris found");
            }
            else
            {
                Debug.Log("Error: num of tri's not found");
                return false;
            }

            //Exclude property short name line and find the end_header keyword
            line = reader.ReadLine();

            // The line just skipped is assumed to be the single face property line. A face element
            // with more than one property, or any extra header line here, fails this check.
            line = reader.ReadLine();
            if (!line.Contains("end_header"))
            {
                Debug.Log("End header not found on correct line, something went wrong here");
                return false;
            }
            //End header parsing

            //Parse object verticies
            for (int i = 0; i < numVerts; i++)
            {
                // These are the defaults for attributes the file lacks. Color.black is (0, 0, 0,
                // 1) in Unity, so a file without an alpha column yields opaque colors.
                Vector3 curVertex = Vector3.zero;
                Vector3 curNormal = Vector3.zero;
                Vector2 curUVS = Vector2.zero;
                Color curColor = Color.black;

                line = reader.ReadLine();

                // Splits on single spaces, so a trailing or doubled space yields an empty token,
                // which changes the count and fails the check below.
                linechunk = line.Split(delimitter.ToCharArray());

                // Each vertex line must have exactly one token per header property. For a header
                // of x y z nx ny nz, every line needs six tokens.
                if (linechunk.Length != headerOrder.Count)
                {
                    Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                    return false;
                }
                for (int j = 0; j < headerOrder.Count; j++)
                {
                    propertyType t = headerOrder[j].propType;
                    // Floats parse with the invariant culture, so 0.5 reads the same under any
                    // system locale. Float columns with unrecognized names are still parsed but
                    // not stored.
                    if (t == propertyType.Float)
                    {
                        float value = float.Parse(linechunk[j], CultureInfo.InvariantCulture);
                        property p = headerOrder[j].prop;
                        switch (p)
                        {
                            case property.x:
                                {
                                    curVertex.x = value;
                                    break;
                                }
                            case property.y:
                                {
                                    curVertex.y = value;
                                    break;
                                }
                            case property.z:
                                {
                                    curVertex.z = value;
                                    break;
                                }
                            case property.nx:
                                {
                                    curNormal.x = value;
                                    break;
                                }
                            case property.ny:
                                {
                                    curNormal.y = value;
                                    break;
                                }
                            case property.nz:
                                {
                                    curNormal.z = value;
                                    break;
                                }
                            case property.s:
                                {
                                    curUVS.x = value;
                                    break;
                                }
                            case property.t:
                                {
                                    curUVS.y = value;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    else if (t == propertyType.Uchar)
                    {
                        // Color bytes are scaled to the 0..1 range: 128 / 255 ≈ 0.502, and 255
                        // gives 1. This parse uses the current culture rather than the invariant
                        // one used for floats.
                        float value = float.Parse(linechunk[j]);
                        switch (headerOrder[j].prop)
                        {
                            case property.r:
                                {
                                    curColor.r = value / 255;
                                    break;
                                }
                            case property.g:
                                {
                                    curColor.g = value / 255;
                                    break;
                                }
                            case property.b:
                                {
                                    curColor.b = value / 255;
                                    break;
                                }
                            case property.a:
                                {
                                    curColor.a = value / 255;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                // Optional attributes are appended only when their flag is on, which keeps each
                // list aligned with perVertices index for index.
                if (uvs)
                {
                    perUVs.Add(curUVS);
                }
                if (normals)
                {
                    perNormals.Add(curNormal);
                }
                if (colors)
                {
                    perColors.Add(curColor);
                }
                perVertices.Add(curVertex);
            }
            //Parse poly data

            for (int i = 0; i < numTris; i++)
            {
                // Face lines have the form count i0 i1 i2. Tokens after the third index are
                // ignored, and indices are not range-checked here; one that reaches numVerts
                // throws later, when the split loop looks it up in perVertices.
                line = reader.ReadLine();
                linechunk = line.Split(delimitter.ToCharArray());

                if (linechunk[0] != "3")
                {
                    Debug.Log("Error: Polygon found is not a tri");
                    return false;
                }

                perTris.Add(int.Parse(linechunk[1]));
                perTris.Add(int.Parse(linechunk[2]));
                perTris.Add(int.Parse(linechunk[3]));
            }

            //Close the stream
            reader.Close();

            // Position in perTris where the current chunk begins. It advances by the chunk's
            // corner count on each pass.
            int startSplit = 0;

            int remainderVerts = numTris * 3;

            //Now that we have the data, we can do the expensive operation of splitting the mesh into multiple objects to overcome the vertex threshold

            List<Vector3> myVertices = new List<Vector3>();
            List<Vector3> myNormals = new List<Vector3>();
            List<Vector2> myUVs = new List<Vector2>();
            List<Color> myColors = new List<Color>();
            List<Vector3> addedBorder = new List<Vector3>();

            List<int> myTris = new List<int>();

            // Each pass builds one chunk from up to threshold consecutive corner indices. For
            // example, 10 triangles give 30 indices; with threshold 12 the passes take 12, 12 and
            // 6 corners and create three child objects.
            while (startSplit < perTris.Count)
            {
                //New mesh for the new object
                Mesh myMesh = new Mesh();

                int incTris = 0;
                incTris = 0;
                //Starting from the startSplit arg, stop the loop when we hit our mesh vertex threshold
                //Or we stop when we reach the end of the perTris array


                for (; incTris < threshold; incTris++)
                {
                    // Ends the last, shorter chunk at the end of perTris. Because perTris.Count
                    // and threshold are both multiples of 3, every chunk ends on a triangle
                    // boundary.
                    if (incTris + startSplit >= perTris.Count)
                        break;

                    // Every triangle corner becomes its own vertex, so vertices shared in the file
                    // are duplicated and a chunk's vertex count equals its index count. The lookup
                    // goes through perTris, so a bad index throws ArgumentOutOfRangeException
                    // here.
                    myVertices.Add(perVertices[perTris[startSplit + incTris]]);

                    // Since vertices are not shared, the chunk's triangle list is simply 0, 1, 2,
                    // … in order, which keeps the winding written in the file.
                    myTris.Add(incTris);



                    // Normals, UVs and colors are fetched through the same corner index, so they
                    // stay aligned with myVertices entry for entry.
                    if (normals)
                    {
                        myNormals.Add(perNormals[perTris[startSplit + incTris]]);
                    }
                    if (uvs)
                    {
                        myUVs.Add(perUVs[perTris[startSplit + incTris]]);
                    }
                    if (colors)
                    {
                        myColors.Add(perColors[perTris[startSplit + incTris]]);
                    }
                }

                foreach (Vector3 v in addedBorder)
                {
                    myVertices.Add(v);
                }

                // Creates a separate child object for each chunk; the obj field is overwritten on
                // every pass.
                obj = new GameObject();

                MeshFilter objFilter = obj.AddComponent<MeshFilter>();
                MeshRenderer objRenderer = obj.AddComponent<MeshRenderer>();

                // Vertices must be set before SetTriangles, because Unity rejects triangle indices
                // beyond the mesh's current vertex count.
                myMesh.SetVertices(myVertices);
                myMesh.SetTriangles(myTris, 0);
                if (normals)
                {
                    myMesh.SetNormals(myNormals);
                }
                if (uvs)
                {
                    myMesh.SetUVs(0, myUVs);
                }
                if (colors)
                {
                    myMesh.SetColors(myColors);
                }
                myMesh.RecalculateBounds();

                //If no normals were specified we can try to have unity generate them, which doesn't always work
                if (!normals)
                {
                    // Chunk corners are never shared, so each vertex touches a single triangle and
                    // the recalculated normals come out flat, one per face.
                    myMesh.RecalculateNormals();
                }

                // Tangents are derived from the normals and UVs already on the mesh, so this call
                // must follow those.
                myMesh.RecalculateTangents();

                
                // Chunks are parented to this importer and placed at its origin, so moving this
                // object moves the whole model.
                obj.transform.parent = transform;
                obj.transform.localPosition = Vector3.zero;

                // After this line, startSplit holds the total number of corners consumed so far.
                // The name below uses it, so in the example above the chunks are named meshName12,
                // meshName24 and meshName30.
                startSplit = startSplit + incTris;

                obj.name = meshName + startSplit.ToString();

                objFilter.sharedMesh = myMesh;
                objRenderer.material = mat;

                //Clear everything
                myVertices.Clear();
                // The working lists are cleared only after the mesh has been given their data. The
                // next pass then starts empty while reusing the same list objects.
                myNormals.Clear();
                myTris.Clear();
                myUVs.Clear();
                myColors.Clear();
                addedBorder.Clear();
            }
        }
        // Every false return happens during parsing, before any chunk object exists. Reaching this
        // line therefore means every chunk was created.
        return true;
    }
    /// <summary>
    /// File form of the split loader: it uses the same header checks, parsing and chunking as the
    /// buffer form above, but reads fileName from Application.streamingAssetsPath. File.OpenText
    /// throws if that file does not exist.
    /// </summary>
    public bool generateMeshSeparate(int threshold)
    {
        //In this class I assume tri-order is correct and I simply populate the tri array with the "ideal" tri-order
        //This is the reverse of the usual process of reading the tri data how it is, then flipping the normals (with verticies and tris) accordingly.
        if (threshold % 3 !=0)
        {
            Debug.Log("Error: Vertex separation threshold must be a multiple of 3");
            return false;
        }

        bool normals = false;
        bool uvs = false;
        bool colors = false;

        Mesh m = new Mesh();
        m.name = meshName;

        int numVerts = 0;

        List<Vector3> perVertices = new List<Vector3>();
        List<Vector3> perNormals = new List<Vector3>();
        List<Vector2> perUVs = new List<Vector2>();
        List<Color> perColors = new List<Color>();

        int numTris = 0;

        List<int> perTris = new List<int>();

        List<Property> headerOrder = new List<Property>();

        //Start reading the ply file, first couple if(!) blocks are just checks to make sure we are parsing a correct file

        //also there is probably a smarter way to do this with less assumptions made for the header
        
        string delimitter = " "; //downside of using stream reader is that the space delimitter is static

        string line;

        string[] linechunk;

        // Disposes the reader on every exit path, including the early false returns.
        StreamReader reader = File.OpenText(Path.Combine(Application.streamingAssetsPath, fileName));
        using (reader)
        {
            //Find and parse the header
            line = reader.ReadLine();

            //Check header for the proper format
            if (!line.Contains("ply"))
            {
                Debug.Log("Error: File is not of proper ply format");
                return false;
            }

            Debug.Log("File is proper ply format");

            // Substring check, so a binary_little_endian header fails here.
            line = reader.ReadLine();
            if (!line.Contains("ascii"))
            {
                Debug.Log("Error: File is not of proper ascii format");
                return false;
            }

            Debug.Log("File is proper ascii format");

            line = reader.ReadLine();
            Debug.Log("Skpping - " + line);

            // The third token of element vertex N is taken as the vertex count.
            line = reader.ReadLine();
            linechunk = line.Split(delimitter.ToCharArray());
            if (linechunk[0] == "element")
            {
                numVerts = int.Parse(linechunk[2]);
                Debug.Log(numVerts + " vertices found");
            }
            else
            {
                Debug.Log("Error: num vertices not found");
                return false;
            }
            // Property scanning stops at the first line without the word property. If the file
            // ends here, ReadLine returns null and the Contains call throws.
            while ((line = reader.ReadLine()).Contains("property"))
            {
                linechunk = line.Split(delimitter.ToCharArray());
                if (linechunk[0] == "property")
                {
                    //Check to see if which vertex properties are included like normals and uv's
                    if (!normals)
                    {
                        // Substring match, so a name such as nx turns normals on even when ny and
                        // nz are absent.
                        if (linechunk[2].Contains("nx") ||
                            linechunk[2].Contains("ny") ||
                            linechunk[2].Contains("nz"))
                        {
                            normals = true;
                            Debug.Log("Normals property found, setting normals to true");
                        }
                    }
                    if (!uvs)
                    {
                        if (linechunk[2].Contains("s") ||
                            linechunk[2].Contains("t"))
                        {
                            Debug.Log("UV property found, setting uvs to true");
                            uvs = true;
                        }
                    }
                    if (!colors)
                    {
                        if (linechunk[2].Contains("red") ||
                            linechunk[2].Contains("green") ||
                            linechunk[2].Contains("blue") ||
                            linechunk[2].Contains("alpha"))
                        {
                            Debug.Log("Color property found, setting colors to true");
                            colors = true;
                        }
                    }

                    //Add a new property with a type and coordinate, we will use this order to parse every vertex

                    headerOrder.Add(toCoordinate(linechunk[1], linechunk[2]));
                }
                else
                {
                    Debug.Log("Error: File does not have the appropriate properties");
                    return false;
                }
            }

            //Look for the # of poly data for the mesh

            linechunk = line.Split(delimitter.ToCharArray());
            if (linechunk[0] == "element")
            {
                numTris = int.Parse(linechunk[2]);
                Debug.Log(numTris + " tris found");
            }
            else
            {
                Debug.Log("Error: num of tri's not found");
                return false;
            }

            //Exclude property short name line and find the end_header keyword
            line = reader.ReadLine();

            // Expects exactly one line, the face property, between the face element and
            // end_header.
            line = reader.ReadLine();
            if (!line.Contains("end_header"))
            {
                Debug.Log("End header not found on correct line, something went wrong here");
                return false;
            }
            //End header parsing

            //Parse object verticies
            for (int i = 0; i < numVerts; i++)
            {
                Vector3 curVertex = Vector3.zero;
                Vector3 curNormal = Vector3.zero;
                Vector2 curUVS = Vector2.zero;
                Color curColor = Color.black;

                line = reader.ReadLine();

                linechunk = line.Split(delimitter.ToCharArray());

                // The column count must match headerOrder exactly, or the load stops here.
                if (linechunk.Length != headerOrder.Count)
                {
                    Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                    return false;
                }
                for (int j = 0; j < headerOrder.Count; j++)
                {
                    propertyType t = headerOrder[j].propType;
                    if (t == propertyType.Float)
                    {
                        // Invariant-culture parse, so a decimal point is always read as the
                        // separator.
                        float value = float.Parse(linechunk[j], CultureInfo.InvariantCulture);
                        property p = headerOrder[j].prop;
                        switch (p)
                        {
                            case property.x:
                                {
                                    curVertex.x = value;
                                    break;
                                }
                            case property.y:
                                {
                                    curVertex.y = value;
                                    break;
                                }
                            case property.z:
                                {
                                    curVertex.z = value;
                                    break;
                                }
                            case property.nx:
                                {
                                    curNormal.x = value;
                                    break;
                                }
                            case property.ny:
                                {
                                    curNormal.y = value;
                                    break;
                                }
                            case property.nz:
                                {
                                    curNormal.z = value;
                                    break;
                                }
                            case property.s:
                                {
                                    curUVS.x = value;
                                    break;
                                }
                            case property.t:
                                {
                                    curUVS.y = value;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    else if (t == propertyType.Uchar)
                    {
                        // Uchar colors are scaled by 255; for example, 51 becomes 0.2.
                        float value = float.Parse(linechunk[j]);
                        switch (headerOrder[j].prop)
                        {
                            case property.r:
                                {
                                    curColor.r = value / 255;
                                    break;
                                }
                            case property.g:
                                {
                                    curColor.g = value / 255;
                                    break;
                                }
                            case property.b:
                                {
                                    curColor.b = value / 255;
                                    break;
                                }
                            case property.a:
                                {
                                    curColor.a = value / 255;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                if (uvs)
                {
                    perUVs.Add(curUVS);
                }
                if (normals)
                {
                    perNormals.Add(curNormal);
                }
                if (colors)
                {
                    perColors.Add(curColor);
                }
                perVertices.Add(curVertex);
            }
            //Parse poly data

            for (int i = 0; i < numTris; i++)
            {
                line = reader.ReadLine();
                linechunk = line.Split(delimitter.ToCharArray());

                // Only triangles are accepted: a quad line starting with 4 makes the whole load
                // return false, and no chunk is created.
                if (linechunk[0] != "3")
                {
                    Debug.Log("Error: Polygon found is not a tri");
                    return false;
                }

                perTris.Add(int.Parse(linechunk[1]));
                perTris.Add(int.Parse(linechunk[2]));
                perTris.Add(int.Parse(linechunk[3]));
            }

            //Close the stream
            reader.Close();

            int startSplit = 0;

            int remainderVerts = numTris * 3;

            //Now that we have the data, we can do the expensive operation of splitting the mesh into multiple objects to overcome the vertex threshold

            List<Vector3> myVertices = new List<Vector3>();
            List<Vector3> myNormals = new List<Vector3>();
            List<Vector2> myUVs = new List<Vector2>();
            List<Color> myColors = new List<Color>();
            List<Vector3> addedBorder = new List<Vector3>();

            List<int> myTris = new List<int>();

            // For example, threshold 64998 and 30000 triangles (90000 corners) produce chunks of
            // 64998 and 25002 vertices.
            while (startSplit < perTris.Count)
            {
                //New mesh for the new object
                Mesh myMesh = new Mesh();

                int incTris = 0;
                incTris = 0;
                //Starting from the startSplit arg, stop the loop when we hit our mesh vertex threshold
                //Or we stop when we reach the end of the perTris array


                for (; incTris < threshold; incTris++)
                {
                    if (incTris + startSplit >= perTris.Count)
                        break;

                    // Corners are copied rather than shared, so each chunk's triangle indices run
                    // 0, 1, 2, … in order.
                    myVertices.Add(perVertices[perTris[startSplit + incTris]]);

                    myTris.Add(incTris);



                    if (normals)
                    {
                        myNormals.Add(perNormals[perTris[startSplit + incTris]]);
                    }
                    if (uvs)
                    {
                        myUVs.Add(perUVs[perTris[startSplit + incTris]]);
                    }
                    if (colors)
                    {
                        myColors.Add(perColors[perTris[startSplit + incTris]]);
                    }
                }

                foreach (Vector3 v in addedBorder)
                {
                    myVertices.Add(v);
                }

                obj = new GameObject();

                MeshFilter objFilter = obj.AddComponent<MeshFilter>();
                MeshRenderer objRenderer = obj.AddComponent<MeshRenderer>();

                myMesh.SetVertices(myVertices);
                // SetTriangles must follow SetVertices, or Unity reports indices outside the
                // vertex range.
                myMesh.SetTriangles(myTris, 0);
                if (normals)
                {
                    myMesh.SetNormals(myNormals);
                }
                if (uvs)
                {
                    myMesh.SetUVs(0, myUVs);
                }
                if (colors)
                {
                    myMesh.SetColors(myColors);
                }
                myMesh.RecalculateBounds();

                //If no normals were specified we can try to have unity generate them, which doesn't always work
                if (!normals)
                {
                    // The result is flat per-face normals, since no two triangles share a vertex
                    // within a chunk.
                    myMesh.RecalculateNormals();
                }

                myMesh.RecalculateTangents();

                
                // Each chunk becomes a child of this importer at its local origin.
                obj.transform.parent = transform;
                obj.transform.localPosition = Vector3.zero;

                // With the example above, the chunks are named meshName64998 and meshName90000.
                startSplit = startSplit + incTris;

                obj.name = meshName+startSplit.ToString();

                objFilter.sharedMesh = myMesh;
                objRenderer.material = mat;

                //Clear everything
                myVertices.Clear();
                // Cleared after the mesh has taken the data, so the next chunk starts empty.
                myNormals.Clear();
                myTris.Clear();
                myUVs.Clear();
                myColors.Clear();
                addedBorder.Clear();
            }
        }
        return true;
    }
    /// <summary>
    /// Builds one mesh with shared vertices: triangle indices from the file point straight into
    /// perVertices, and the result replaces the mesh on this object's own MeshFilter instead of
    /// creating children. There is no vertex threshold here. It logs every property, vertex, normal
    /// and face line, so the log volume grows with file size.
    /// </summary>
    public bool generateMesh()
    {
        //In this class I assume tri-order is correct and I simply populate the tri array with the "ideal" tri-order
        //This is the reverse of the usual process of reading the tri data how it is, then flipping the normals (with verticies and tris) accordingly.

        bool normals = false;
        bool uvs = false;
        bool colors = false;

        // This mesh is filled below and handed to mf; its name comes from meshName.
        Mesh m = new Mesh();
        m.name = meshName;

        int numVerts=0;

        List<Vector3> perVertices = new List<Vector3>();
        List<Vector3> perNormals = new List<Vector3>();
        List<Vector2> perUVs = new List<Vector2>();
        List<Color> perColors = new List<Color>();
        
        int numTris=0;

        List<int> perTris = new List<int>();

        List<Property> headerOrder = new List<Property>();

        //Start reading the ply file, first couple if(!) blocks are just checks to make sure we are parsing a correct file

        //also there is probably a smarter way to do this with less assumptions made for the header

        string delimitter=" "; //downside of using stream reader is that the space delimitter is static

        string line;

        string[] linechunk;

        // Opens fileName relative to the streaming assets folder; a missing file throws here.
        StreamReader reader = File.OpenText(Path.Combine(Application.streamingAssetsPath, fileName));
        using (reader)
        {
            //Find and parse the header
            line = reader.ReadLine();

            //Check header for the proper format
            if (!line.Contains("ply"))
            {
                Debug.Log("Error: File is not of proper ply format");
                return false;
            }

            Debug.Log("File is proper ply format");

            // The header must say ascii on its second line, or the method returns false.
            line = reader.ReadLine();
            if (!line.Contains("ascii"))
            {
                Debug.Log("Error: File is not of proper ascii format");
                return false;
            }

            Debug.Log("File is proper ascii format");

            line = reader.ReadLine();
            Debug.Log("Skpping - " + line);

            line = reader.ReadLine();
            linechunk = line.Split(delimitter.ToCharArray());
            if (linechunk[0] == "element")
            {
                numVerts = int.Parse(linechunk[2]);
                Debug.Log(numVerts+" vertices found");
            }
            else
            {
                Debug.Log("Error: num vertices not found");
                return false;
            }
            // Stops at the first line without the word property. If the file ends here, ReadLine
            // returns null and the Contains call throws.
            while ((line = reader.ReadLine()).Contains("property"))
            {
                linechunk = line.Split(delimitter.ToCharArray());
                if (linechunk[0] == "property")
                {
                    //Check to see if which vertex properties are included like normals and uv's
                    if(!normals)
                    {
                        if (linechunk[2].Contains("nx") ||
                            linechunk[2].Contains("ny") ||
                            linechunk[2].Contains("nz"))
                        {
                            normals = true;
                            Debug.Log("Normals property found, setting normals to true");
                        }
                    }
                    if(!uvs)
                    {
                        // Substring tests, so any property name containing s or t turns UVs on.
                        if (linechunk[2].Contains("s") ||
                            linechunk[2].Contains("t"))
                        {
                            Debug.Log("UV property found, setting uvs to true");
                            uvs = true;
                        }
                    }
                    if(!colors)
                    {
                        if(linechunk[2].Contains("red") ||
                            linechunk[2].Contains("green") ||
                            linechunk[2].Contains("blue") ||
                            linechunk[2].Contains("alpha"))
                        {
                            Debug.Log("Color property found, setting colors to true");
                            colors = true;
                        }
                    }

                    //Add a new property with a type and coordinate, we will use this order to parse every vertex

                    headerOrder.Add(toCoordinate(linechunk[1],linechunk[2]));

                    Debug.Log(toCoordinate(linechunk[1], linechunk[2]) + " assigned to order - " + (headerOrder.Count - 1));
                }
                else
                {
                    Debug.Log("Error: File does not have the appropriate properties");
                    return false;
                }
            }

            //Look for the # of poly data for the mesh

            linechunk = line.Split(delimitter.ToCharArray());
            if (linechunk[0] == "element")
            {
                numTris = int.Parse(linechunk[2]);
                Debug.Log(numTris + " tris found");
            }
            else
            {
                Debug.Log("Error: num of tri's not found");
                // Logs the offending line, which is the first header line after the vertex
                // properties.
                Debug.Log("buffer dump: "+line);
                return false; 
            }

            //Exclude property short name line and find the end_header keyword
            line = reader.ReadLine();

            line = reader.ReadLine();
            if (!line.Contains("end_header"))
            {
                Debug.Log("End header not found on correct line, something went wrong here");
                return false;
            }
            //End header parsing

            //Parse object verticies
            for (int i = 0; i < numVerts; i++)
            {
                Vector3 curVertex = Vector3.zero;
                Vector3 curNormal = Vector3.zero;
                Vector2 curUVS = Vector2.zero;
                Color curColor = Color.black;
                
                line = reader.ReadLine();

                linechunk = line.Split(delimitter.ToCharArray());

                // Each vertex line needs one token per header property; a trailing space adds an
                // empty token and fails this check.
                if (linechunk.Length != headerOrder.Count)
                {
                    Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                    return false;
                }
                for (int j = 0; j < headerOrder.Count; j++)
                {
                    propertyType t = headerOrder[j].propType;
                    if (t == propertyType.Float)
                    {
                        // Invariant-culture parse; float columns with unrecognized names are
                        // parsed but not stored.
                        float value = float.Parse(linechunk[j], CultureInfo.InvariantCulture);
                        property p = headerOrder[j].prop;
                        switch (p)
                        {
                            case property.x:
                                {
                                    curVertex.x = value;
                                    break;
                                }
                            case property.y:
                                {
                                    curVertex.y = value;
                                    break;
                                }
                            case property.z:
                                {
                                    curVertex.z = value;
                                    break;
                                }
                            case property.nx:
                                {
                                    curNormal.x = value;
                                    break;
                                }
                            case property.ny:
                                {
                                    curNormal.y = value;
                                    break;
                                }
                            case property.nz:
                                {
                                    curNormal.z = value;
                                    break;
                                }
                            case property.s:
                                {
                                    curUVS.x = value;
                                    break;
                                }
                            case property.t:
                                {
                                    curUVS.y = value;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                    else if (t == propertyType.Uchar)
                    {
                        // Color bytes are divided by 255; for example, 255 becomes 1.
                        float value = float.Parse(linechunk[j]);
                        switch (headerOrder[j].prop)
                        {
                            case property.r:
                                {
                                    curColor.r = value / 255;
                                    break;
                                }
                            case property.g:
                                {
                                    curColor.g = value / 255;
                                    break;
                                }
                            case property.b:
                                {
                                    curColor.b = value / 255;
                                    break;
                                }
                            case property.a:
                                {
                                    curColor.a = value / 255;
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }
                // Writes two log lines per vertex.
                Debug.Log("Adding vertex - " + curVertex);
                Debug.Log("Adding normal - " + curNormal);
                if (uvs)
                {
                    perUVs.Add(curUVS);
                }
                if(normals)
                {
                    perNormals.Add(curNormal);
                }
                if(colors)
                {
                    perColors.Add(curColor);
                }
                perVertices.Add(curVertex);
            }
            //Parse poly data

            for (int i = 0; i < numTris; i++)
            {
                line = reader.ReadLine();
                linechunk = line.Split(delimitter.ToCharArray());

                // Any face that is not a triangle makes the whole load return false before the
                // mesh is touched.
                if (linechunk[0] != "3")
                {
                    Debug.Log("Error: Polygon found is not a tri");
                    return false;
                }

                perTris.Add(int.Parse(linechunk[1]));
                perTris.Add(int.Parse(linechunk[2]));
                perTris.Add(int.Parse(linechunk[3]));

                // Echoes every face line to the log.
                Debug.Log("buffer dump: " + line);
                
            }

            //Close the stream
            reader.Close();

            //Set up the mesh
            m.SetVertices(perVertices);
            // Indices are used as written, so each must be below numVerts. SetVertices has to come
            // first so that Unity can validate them against the vertex count.
            m.SetTriangles(perTris,0);
            //the weird indexer at the end is the submesh id

            if(normals)
            {
                m.SetNormals(perNormals);
            }
            if(uvs)
            {
                m.SetUVs(0,perUVs);
            }
            if(colors)
            {
                m.SetColors(perColors);
            }
            // Bounds are computed from the full vertex set just assigned.
            m.RecalculateBounds();
            if (!normals)
            {
                // Vertices here are shared, so RecalculateNormals averages across adjoining
                // triangles and gives smooth shading, unlike the flat result of the split loaders.
                m.RecalculateNormals();
            }
            // Must follow the normal and UV calls, since tangents are derived from them.
            m.RecalculateTangents();
            // Needs the mf and mr set in Start. If Start has not run they are null, and this
            // throws after the whole file has been parsed.
            mf.sharedMesh = m;
            mr.material = mat;
        }
        return true;
    }
    /// <summary>
    /// Maps one header line's type token and name token to a Property. These are exact,
    /// case-sensitive matches, unlike the substring tests that set the flags. For example, float nx
    /// gives nx/Float, uchar red gives r/Uchar, and double x gives x/unknown, a column the vertex
    /// loops skip.
    /// </summary>
    public Property toCoordinate(string type, string coord)
    {

        Property p = new Property();
        // The PLY color names map to the short enum members, and unmatched names such as intensity
        // fall through to unknown.
        switch (coord)
        {
            case "x":
                p.prop = property.x;
                break;
            case "y":
                p.prop = property.y;
                break;
            case "z":
                p.prop = property.z;
                break;
            case "nx":
                p.prop = property.nx;
                break;
            case "ny":
                p.prop = property.ny;
                break;
            case "nz":
                p.prop = property.nz;
                break;
            case "s":
                p.prop = property.s;
                break;
            case "t":
                p.prop = property.t;
                break;
            case "red":
                p.prop = property.r;
                break;
            case "green":
                p.prop = property.g;
                break;
            case "blue":
                p.prop = property.b;
                break;
            case "alpha":
                p.prop = property.a;
                break;
            default:
                p.prop = property.unknown;
                break;
        }
        // The type picks the parse branch: Float values can only fill position, normal and UV
        // slots, and Uchar values only color slots. A color declared as float, or a position
        // declared as uchar, is parsed but not stored.
        switch (type)
        {
            case "float":
                p.propType = propertyType.Float;
                break;
            case "uchar":
                p.propType = propertyType.Uchar;
                break;
            default:
                p.propType = propertyType.unknown;
                break;
        }
        return p;
    }
}
