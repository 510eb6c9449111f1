/*
 * Builds a Unity GameObject from the text of an ASCII PLY model. ImportPLYFile reads the header to
 * learn the vertex and face counts and the vertex row columns, using toCoordinate to turn each
 * property's type and name into a Property. It then parses vertex rows into position, normal, UV
 * and colour lists and face rows into triangle indices. The triangle index list is cut into chunks
 * of at most 64998 indices, and each chunk becomes its own Mesh, either on the root object or on a
 * child. A DisplayModeVertexMaps entry per chunk records how original vertex indices map to that
 * chunk's local ones. Each explicit header, count or face check that fails logs a message and
 * returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PLYImport
{
	/// <summary>
	/// Meaning of one vertex row column: s and t are texture coordinates, r/g/b/a are colour
	/// channels, custom marks an unrecognised column kept by its name, and unknown marks a name
	/// toCoordinate could not match.
	/// </summary>
	public enum property { x, y, z, nx, ny, nz, s, t, r, g, b, a, unknown, custom };
    /// <summary>
    /// Encoding of a column: Float values are used as read, Uchar values are scaled from 0–255 to
    /// 0–1, and unknown columns are counted toward the row width but never read.
    /// </summary>
    public enum propertyType { Float, Uchar, unknown};

	/// <summary>
	/// One header property line; the order of the properties list equals the column order in each
	/// vertex row.
	/// </summary>
	public class Property
    {
        public property prop;
        public propertyType propType;
        /// <summary>
        /// For custom columns, the property's name tokens joined with single spaces.
        /// </summary>
        public string customName = string.Empty;
        /// <summary>
        /// For custom columns, one parsed value per vertex row, allocated after the header once the
        /// vertex count is known.
        /// </summary>
        public float[] mapping;
    }

    /// <summary>
    /// Takes the whole file text and returns the root GameObject, or null when a check fails.
    /// </summary>
    public static UnityEngine.GameObject ImportPLYFile(string Content, bool ImportMaps = true)
	{
        GameObject retObject;
        retObject = new GameObject();
        // Triangle indices per chunk. Being a multiple of 3 keeps each triangle inside one chunk,
        // and because a chunk cannot reference more distinct vertices than it has indices, each
        // chunk's mesh stays under 65535 vertices.
        int vertSep = 64998; // 65535 is unity's max. must be a multiple of 3
        if (vertSep % 3 != 0)
        {
            Debug.Log("Error: Vertex separation threshold must be a multiple of 3");
            return null;
        }

        bool normalsFound = false;
        bool uvsFound = false;
        bool colorsFound = false;
        bool customFound = false;

        Mesh mesh = new Mesh();
		mesh.name = "Generated Mesh";

		int numVertices = 0;
		List<Vector3> vertices = new List<Vector3>();
		List<Vector3> normals = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<Color> colors = new List<Color>();
        int numPolygons = 0;
        List<int> tris = new List<int>();
        List<Property> properties = new List<Property>();

        string delimiter = " ";
        string tempLine;
        string[] splitData;

        // Trimming removes a trailing '\r' from CRLF files and stray spaces, so exact comparisons
        // such as the one against "end_header" still match.
        string[] fileLines = Content.Split('\n');
        for (int i = 0; i < fileLines.Length; i++)
            fileLines[i] = fileLines[i].Trim();

        // The first two lines must mention "ply" and "ascii", so binary PLY text is rejected here.
        if (!fileLines[0].Contains("ply"))
        {
            Debug.Log("Error: File is not of proper ply format");
            GameObject.Destroy(retObject);
            return null;
        }
        Debug.Log("File is proper ply format");

        if (!fileLines[1].Contains("ascii"))
        {
            Debug.Log("Error: File is not of proper ascii format");
            GameObject.Destroy(retObject);
            return null;
        }
        Debug.Log("File is proper ascii format");

        // Comment lines are skipped. The first other line must be the vertex element line, whose
        // third token is the count: "element vertex 8" gives 8.
        int index = 2;
        for (; index < fileLines.Length; index++)
        {
            splitData = fileLines[index].Split(delimiter.ToCharArray());
            if (splitData[0] == "comment")
                continue;
            else
                break;
        }

        tempLine = fileLines[index];
        splitData = tempLine.Split(delimiter.ToCharArray());
        if (splitData[0] == "element")
        {
            numVertices = int.Parse(splitData[2]);
            Debug.Log(numVertices + " vertices found");
        }
        else
        {
            Debug.Log("Error: num vertices not found");
            GameObject.Destroy(retObject);
            return null;
        }

		// The scan restarts at the vertex element line, so numPolygons first takes the vertex
		// count and is then overwritten by the next element line, normally "element face N". The
		// scan stops with index on the end_header line.
		while (index < fileLines.Length && fileLines[index] != "end_header")
		{
			tempLine = fileLines[index];
			splitData = tempLine.Split(delimiter.ToCharArray());

			if (splitData[0] == "element")
			{
				numPolygons = int.Parse(splitData[2]);
                Debug.Log(numPolygons + " tris found");
            }

			if (splitData[0] == "property")
			{
                // The presence flags come from substring tests on the property name. They decide
                // whether normals, UVs and colours are collected per vertex and uploaded to each
                // mesh.
                if (!normalsFound)
				{
					if (splitData[2].Contains("nx") || splitData[2].Contains("ny") || splitData[2].Contains("nz"))
					{
                        normalsFound = true;
						Debug.Log("Normals property found, setting normals to true");
                    }
                }
				if (!uvsFound)
				{
					if (splitData[2].Contains("s") || splitData[2].Contains("t"))
                    {
						Debug.Log("UV property found, setting uvs to true");
						uvsFound = true; 
                    }
                }
				if (!colorsFound)
				{
					if (splitData[2].Contains("red") || splitData[2].Contains("green") || splitData[2].Contains("blue") || splitData[2].Contains("alpha"))
                    {
						Debug.Log("Color property found, setting colors to true");
						colorsFound = true; 
                    }
                }

                // For scalar properties, token 1 is the type and token 2 the name. For list
                // properties these are "list" and the count type, so they come back as unknown.
                Property p = toCoordinate(splitData[1], splitData[2]);

                // A recognised name is kept even when its type is unknown, so that column still
                // counts toward the expected row width.
                if (p.prop != property.unknown)
                {
                    properties.Add(p);
                }
                else
                {
                    try
                    {
                        // The face list property, such as "property list uchar int
                        // vertex_indices", is not a vertex column and is skipped. The index++ is
                        // needed because continue bypasses the increment at the end of the loop.
                        if (splitData.Length > 4 && splitData[4] == "vertex_indices")
                        {
                            index++;
                            continue;
                        }

                        if (splitData.Length > 5 && splitData[5] == "vertex_indices")
                        {
                            index++;
                            continue;
                        }

                        // Any other property becomes a custom Float column; "property float
                        // quality" gives customName "quality".
                        if (splitData[2] != string.Empty)
                        {
                            Property UnknownProperty = new Property();
                            UnknownProperty.prop = property.custom;
                            UnknownProperty.propType = propertyType.Float;
                            string UnknownName = splitData[2];
                            for (int i = 3; i < splitData.Length; i++)
                                UnknownName += " " + splitData[i];
                            UnknownProperty.customName = UnknownName;
                            properties.Add(UnknownProperty);
                            customFound = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.Log(ex.Message);
                    }
                }
			}

            index++;
        }

        // Counts the lines after end_header. With 20 lines and end_header at position 9, 10 lines
        // remain, so 8 vertices and 2 faces pass but 8 vertices and 3 faces fail.
        int remainingLines = fileLines.Length - index - 1;
        if (numVertices < 0 || numPolygons < 0 || numVertices > remainingLines || numPolygons > remainingLines - numVertices)
        {
            Debug.Log("Error: element counts in header do not match file contents");
            GameObject.Destroy(retObject);
            return null;
        }

        // Custom mapping arrays can only be sized now that the header's vertex count is known and
        // validated.
        if (customFound)
        {
            for (int i = 0; i < properties.Count; i++)
            {
                if (properties[i].prop == property.custom)
                    properties[i].mapping = new float[numVertices];
            }
        }

        for (int i = 0; i < numVertices; i++)
		{
			Vector3 coord = Vector3.zero, norm = Vector3.zero;
			Vector2 uvCoord = Vector2.zero;
			Color col = Color.black;

			// Index is advanced before reading, so the first vertex row read is the line after
			// end_header.
			index++;
			tempLine = fileLines[index];
			splitData = tempLine.Split(delimiter.ToCharArray());

			// A row must have exactly one token per property. A mismatched row is logged and adds
			// nothing to any list, so vertices can end up shorter than numVertices.
			if (splitData.Length != properties.Count)
			{
				Debug.Log("Error: string length of polygon " + i + " is incorrect, please investigate source file");
                continue;
			}

			for (int j = 0; j < properties.Count; j++)
			{
				propertyType propertyData = properties[j].propType;

				if (propertyData == propertyType.Float)
				{
					// Invariant culture makes '.' the decimal separator regardless of the system
					// locale.
					var coordinate = float.Parse(splitData[j], System.Globalization.CultureInfo.InvariantCulture);
					var coordinateEnum = properties[j].prop;
                    switch (coordinateEnum)
                    {
                        case property.x:
                            coord.x = coordinate;
                            break;
                        // File y is stored in Unity z and file z in Unity y, for positions and
                        // normals alike: file (1, 2, 3) becomes (1, 3, 2).
                        case property.y:
                            coord.z = coordinate;
                            break;
                        case property.z:
                            coord.y = coordinate;
                            break;
                        case property.nx:
                            norm.x = coordinate;
                            break;
                        case property.ny:
                            norm.z = coordinate;
                            break;
                        case property.nz:
                            norm.y = coordinate;
                            break;
                        case property.s:
                            uvCoord.x = coordinate;
                            break;
                        case property.t:
                            uvCoord.y = coordinate;
                            break;
                        default:
                            break;
                    }
				}
				else if (propertyData == propertyType.Uchar)
				{
                    // Colour bytes are divided by 255, so 128 becomes about 0.502. Channels absent
                    // from the file keep Color.black's values, so a missing alpha stays 1.
                    var coordinate = float.Parse(splitData[j]);
                    var coordinateEnum = properties[j].prop;
					switch (coordinateEnum)
					{
						case property.r:
							col.r = coordinate / 255.0f;
							break;
						case property.g:
							col.g = coordinate / 255.0f;
							break;
						case property.b:
							col.b = coordinate / 255.0f;
							break;
						case property.a:
							col.a = coordinate / 255.0f;
							break;
					}
				}

                // Custom columns carry propType Float, so they pass through the Float switch
                // without effect and are stored here under the vertex row number i.
                if (properties[j].prop == property.custom)
				{
					var value = float.Parse(splitData[j], System.Globalization.CultureInfo.InvariantCulture);
					properties[j].mapping[i] = value;
				}
            }

			// These lists grow in step with vertices whenever their flag is set, so each stays
			// index-aligned with vertices for the chunk copy below.
			if (uvsFound)
			{
				uv.Add(uvCoord);
			}

			if (normalsFound)
			{
				normals.Add(norm);
			}

			if (colorsFound)
			{
				colors.Add(col);
			}

			vertices.Add(coord);
        }

        for (int i = 0; i < numPolygons; i++)
		{
			index++;
			tempLine = fileLines[index];
			splitData = tempLine.Split(delimiter.ToCharArray());

			// Only triangles are accepted: the first token is the corner count, as in "3 0 1 2". A
			// quad line aborts the whole import.
			if (splitData.Length < 4 || splitData[0] != "3")
			{
				Debug.Log("Error: Polygon found is not a tri");
                return null;
            }

			int v0 = int.Parse(splitData[1]);
			int v1 = int.Parse(splitData[2]);
			int v2 = int.Parse(splitData[3]);
			// Indices are checked against the vertices actually parsed, so the chunk loop's list
			// lookups stay in range.
			if (v0 >= vertices.Count || v1 >= vertices.Count || v2 >= vertices.Count)
			{
				Debug.Log("Error: Polygon " + i + " references a vertex that does not exist");
				GameObject.Destroy(retObject);
				return null;
			}

			tris.Add(v0);
			tris.Add(v1);
			tris.Add(v2);
		}

        fileLines = null;

        // VertMaps receives one BaseVertexMap per chunk. The first map targets the root, which
        // holds the first chunk.
        DisplayModeVertexMaps VertMaps = retObject.AddComponent<DisplayModeVertexMaps>();
        DisplayModeVertexMaps.BaseVertexMap BaseMap = new DisplayModeVertexMaps.BaseVertexMap();
        BaseMap.GO = retObject;
        // One slot per parsed vertex, where -1 means the vertex is not used by this chunk.
        BaseMap.Mapping = new int[vertices.Count];

        for (int i = 0; i < vertices.Count; i++)
            BaseMap.Mapping[i] = -1;

        int currentIndex = 0;
        int triCount = numPolygons * 3;

        List<Vector3> verticesFinal = new List<Vector3>();
        List<Vector3> normalsFinal = new List<Vector3>();
        List<Vector2> uvFinal = new List<Vector2>();
        List<Color> colorsFinal = new List<Color>();
        List<int> trisFinal = new List<int>();
        List<Vector3> extraVertices = new List<Vector3>();
        Dictionary<int, int> existingMapping = new Dictionary<int, int>();

        // Each pass consumes up to vertSep indices starting at currentIndex. For example, 100000
        // triangles (300000 indices) give four chunks of 64998 and a last chunk of 40008.
        while (currentIndex < tris.Count)
        {
            Mesh MeshToUse = new Mesh();
            int finalIndex = 0;
            int currentArrayIndex = 0;
            int closestVert = 0;
            // On exit, finalIndex is the number of indices this pass consumed.
            for (finalIndex = 0; finalIndex < vertSep; finalIndex++)
            {

                if (finalIndex + currentIndex >= tris.Count)
                    break;

                currentArrayIndex = finalIndex + currentIndex;
                closestVert = tris[currentArrayIndex];

                // A negative index is clamped to vertex 0.
                if (closestVert < 0)
                    closestVert = 0;

                // existingMapping turns an original vertex index into its index within this chunk.
                // On first use, the vertex and its attributes are copied; later uses reuse it.
                // Indices 5, 9, 5 give chunk vertices [v5, v9] and trisFinal 0, 1, 0.
                if (existingMapping.ContainsKey(closestVert))
                {
                    closestVert = existingMapping[closestVert];
                    trisFinal.Add(closestVert);
                }
                else
                {
                    verticesFinal.Add(vertices[closestVert]);
                    if (normalsFound)
                        normalsFinal.Add(normals[closestVert]);
                    if (uvsFound)
                        uvFinal.Add(uv[closestVert]);
                    if (colorsFound)
                        colorsFinal.Add(colors[closestVert]);

                    existingMapping.Add(closestVert, verticesFinal.Count - 1);
                    trisFinal.Add(verticesFinal.Count - 1);

                }

                
            }

            foreach (Vector3 extra in extraVertices)
                verticesFinal.Add(extra);

            GameObject target = null;

            // The first chunk goes on the root. Later chunks get a child at an identity local
            // transform, and BaseMap.GO is pointed at it, because the maps made at the end of each
            // pass have no target yet.
            if (currentIndex != 0)
            {
                target = new GameObject();
                target.transform.SetParent(retObject.transform, false);
                target.transform.localPosition = Vector3.zero;
                target.transform.localScale = Vector3.one;

                BaseMap.GO = target;
            }
            else
            {
                target = retObject;
            }

            MeshFilter meshfilter = target.AddComponent<MeshFilter>();
            MeshRenderer meshrenderer = target.AddComponent<MeshRenderer>();

            MeshToUse.SetVertices(verticesFinal);
            MeshToUse.SetTriangles(trisFinal, 0);

            if (normalsFound)
                MeshToUse.SetNormals(normalsFinal);
            // If setting UVs or colours throws, the exception is swallowed and the mesh is kept
            // without that channel.
            try
            {
                if (uvsFound)
                    MeshToUse.SetUVs(0, uvFinal);
            }
            catch { }
            try
            {
                if (colorsFound)
                    MeshToUse.SetColors(colorsFinal);
            }
            catch { }

            // Normals are rebuilt from the triangles only when the file had none; bounds and
            // tangents are always rebuilt.
            MeshToUse.RecalculateBounds();
            if (normalsFound == false)
            {
                MeshToUse.RecalculateNormals();
            }
            MeshToUse.RecalculateTangents();
            MeshToUse.name = "Runtime PLY File";
			target.transform.localPosition = Vector3.zero;

            // The name uses the advanced count, so the root in the example above is named
            // "Additional - 64998" and the last child "Additional - 300000".
            currentIndex += finalIndex;
            target.name = "Additional - " + currentIndex.ToString();

            meshfilter.sharedMesh = MeshToUse;

            // Copies this chunk's original-to-local vertex indices into the map, leaving -1 for
            // vertices the chunk does not use.
            foreach (KeyValuePair<int, int> pair in existingMapping)
                BaseMap.Mapping[pair.Key] = pair.Value;

            VertMaps.VertexMaps.Add(BaseMap);
            // A fresh map and cleared per-chunk lists let the next chunk number its vertices from
            // 0 again.
            BaseMap = new DisplayModeVertexMaps.BaseVertexMap();
            BaseMap.Mapping = new int[vertices.Count];
            for (int v = 0; v < vertices.Count; v++)
                BaseMap.Mapping[v] = -1;

            verticesFinal.Clear();
            normalsFinal.Clear();
            trisFinal.Clear();
            uvFinal.Clear();
            colorsFinal.Clear();
            extraVertices.Clear();
            existingMapping.Clear();
        }

        return retObject;
    }

    /// <summary>
    /// Name-to-code table, built lazily on the first call and then shared by all later calls.
    /// </summary>
    private static Dictionary<string, int> propertyLookup;
    /// <summary>
    /// Matches type exactly against "float" and "uchar", and the name exactly against the table.
    /// Anything else gives unknown, so ("float", "x") gives x/Float and ("double", "x") gives
    /// x/unknown.
    /// </summary>
    public static Property toCoordinate(string type, string coord)
    {
        Property retValue = new Property();

        retValue.prop = property.unknown;

        if (coord != null)
        {
            if (propertyLookup == null)
            {
                Dictionary<string, int> t = new Dictionary<string, int>(12);
                t.Add("x", 0);
                t.Add("y", 1);
                t.Add("z", 2);
                t.Add("nx", 3);
                t.Add("ny", 4);
                t.Add("nz", 5);
                t.Add("s", 6);
                t.Add("t", 7);
                t.Add("red", 8);
                t.Add("green", 9);
                t.Add("blue", 10);
                t.Add("alpha", 11);
                propertyLookup = t;
            }

            int v;
            // The dictionary uses the default case-sensitive comparison, so names such as "X" or
            // "vx" stay unknown.
            if (propertyLookup.TryGetValue(coord, out v))
            {
                switch (v)
                {
                    case 12: //default
                        break;
                    case 0: //x
                        retValue.prop = property.x;
                        break;
                    case 1: //y
                        retValue.prop = property.y;
                        break;
                    case 2: //z
                        retValue.prop = property.z;
                        break;
                    case 3: //nx
                        retValue.prop = property.nx;
                        break;
                    case 4: //ny
                        retValue.prop = property.ny;
                        break;
                    case 5: //nz
                        retValue.prop = property.nz;
                        break;
                    case 6: //s
                        retValue.prop = property.s;
                        break;
                    case 7: //t
                        retValue.prop = property.t;
                        break;
                    case 8: //r
                        retValue.prop = property.r;
                        break;
                    case 9: //g
                        retValue.prop = property.g;
                        break;
                    case 10: //b
                        retValue.prop = property.b;
                        break;
                    case 11: //a
                        retValue.prop = property.a;
                        break;
                }
            }
        }

        retValue.propType = propertyType.unknown;

        if (type != null)
        {
            switch (type)
            {
                case "float":
                    retValue.propType = propertyType.Float;
                    break;
                case "uchar":
                    retValue.propType = propertyType.Uchar;
                    break;
            }
        }

        return retValue;
    }
}
