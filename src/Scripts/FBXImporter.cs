/*
 * Builds an in-memory tree of FBX content from either the text or the binary form of the format,
 * then answers slash-separated path lookups against it. Text input is parsed line by line by
 * LoadFromStream into nested Node objects that hold name/value string properties. Binary input is
 * walked record by record with BinaryRecord and rendered by StringifyBinary into the same text
 * layout. That text is fed back through LoadFBXFromString, so both forms end in one parser. Base
 * holds the root and is replaced by every load, so GetValue and GetNode only work after a load,
 * and WideHeaders must be set from the version before any binary record is read.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System;
using System.IO.Compression;

public class FBXImporter {
    private Node Base; //The root node of the loaded document
    private List<FBXObject> Objects = new List<FBXObject>(); // Loaded objects, cleared on each load.
    public string Version = "6.1"; //FBX version of the loaded file.
    private bool WideHeaders; //Binary 7.5+ files use 64-bit record header fields.

    //Basic access for the importer
    public string GetValue(string S) {
        // Base is null until a load has run, so calling either accessor first throws a
        // NullReferenceException.
        return Base.Get(S);
    }
    public Node GetNode(string S) {
        return Base.GetNode(S);
    }

    //Checks the file header to see whether the file is a binary FBX.
    public static bool IsBinary(string FileName) {

        // Compares the first 22 bytes of the file with a fixed signature. A file shorter than that
        // leaves zeros at the end of T and normally fails the comparison.
        System.IO.Stream IS = File.OpenRead(FileName);
        byte[] T = new byte[22];
        IS.Read(T, 0, 22);
        IS.Close();

        byte[] Check = new byte[23] {0x4B, 0x61, 0x79, 0x64, 0x61, 0x72, 0x61, 0x20, 0x46, 0x42, 0x58, 0x20, 0x42, 0x69, 0x6E, 0x61, 0x72, 0x79, 0x20, 0x20, 0x00, 0x1A, 0x00 };

        for (int P = 0; P < 22; P++) {
            if (Check[P] != T[P])
                return false;
        }

        return true;
    }

    /// <summary>
    /// Emits one text line per record at this nesting level, indented two spaces per depth, as
    /// "Name: props" or "Name: props {" followed by the children and a closing brace. Children are
    /// handled by recursion. A record with a zero name length ends the current level, which is how
    /// a child list's terminating record stops the inner call.
    /// </summary>
    private void StringifyBinary(System.IO.Stream S, ref StringBuilder FBXASCII, int Depth = 0) {
        string Tab = "";
        for (int P = 0; P < Depth; P++)
            Tab += "  ";

        BinaryRecord R = new BinaryRecord();
        R.Wide = WideHeaders;
        R.Load(S);

        while (R.Name != string.Empty) {
            FBXASCII.Append(Tab + R.Name + ":");

            if (R.HasProperties()) {
                FBXASCII.Append(" " + R.LoadPropertiesAsString(S));
            }

            if (R.HasChildNodes()) {
                FBXASCII.Append(" {\r\n");

                // Seeking to the end of the property list, rather than trusting where property
                // reading stopped, keeps the first child record aligned even when
                // LoadPropertiesAsString gave up early.
                R.SkipProperties(S);
                StringifyBinary(S, ref FBXASCII, Depth + 1);

                FBXASCII.Append(Tab + "}\r\n");
            }
            else
                FBXASCII.Append("\r\n");

            // Jumps to the record's absolute end offset, which also passes over the children's
            // terminating record. If that does not move the stream forward, for example with an
            // end offset of zero, the loop stops instead of reading the same record again forever.
            R.Skip(S);
            if (S.Position <= R.Beginning)
                break;
            R.Load(S);
        }
    }

    public bool LoadFromBinaryStream(System.IO.Stream S) {
        // The 27 bytes are the 23-byte signature plus a 4-byte little-endian version number at
        // offset 23.
        byte[] T = new byte[28];
        S.Read(T, 0, 27);

        byte[] Check = new byte[23] {0x4B, 0x61, 0x79, 0x64, 0x61, 0x72, 0x61, 0x20, 0x46, 0x42, 0x58, 0x20, 0x42, 0x69, 0x6E, 0x61, 0x72, 0x79, 0x20, 0x20, 0x00, 0x1A, 0x00 };
        for (int P = 0; P < 22; P++) {
            if (Check[P] != T[P]) {
                Console.WriteLine("Invalid Binary FBX Header");
                S.Close();
                return false;
            }
        }

        float Ver = 0;

        // The version is stored as an integer times 1000, so 7400 gives 7.4 and 7500 gives 7.5,
        // which turns on 64-bit record headers below.
        Ver = BitConverter.ToInt32(T, 23) / (float)1000.0;

        Console.WriteLine("Loading Binary FBX - Version " + Ver);

        Version = Ver.ToString();
        WideHeaders = Ver >= 7.5;

        StringBuilder NewFBX = new StringBuilder();

        // The stream must be positioned just after the header here, because the first record
        // starts at offset 27.
        StringifyBinary(S, ref NewFBX);
       
       try{ 
        S.Close();
       }catch{}

       // When a fixed local directory exists, the rendered text is also written to a file there.
       // Any I/O error is swallowed so loading continues.
       try{ 
       if (System.IO.Directory.Exists("c:\\tmp"))
       {
         TextWriter T2= File.CreateText("c:\\tmp\\ARDIsample.fbx");
         T2.WriteLine(NewFBX.ToString());
         T2.Flush();
         T2.Close();         
       }
       }catch{}
       
        // The result of the text parse is ignored, and this method reports true once the header is
        // valid.
        LoadFBXFromString(NewFBX.ToString());
      
        return true;
    }

    public bool LoadFBXFromString(string Content) {

        // ASCII encoding replaces any character above 127 with '?', so non-ASCII names do not
        // survive this round trip.
        byte[] s = ASCIIEncoding.ASCII.GetBytes(Content);
        MemoryStream Stream = new MemoryStream(s, 0, s.Length);

        bool Return = LoadFromStream(Stream);

        Stream.Close();
        return Return;
    }
    
    /// <summary>
    /// Keeps a stack of open nodes in Levels. A line whose value contains "{" pushes a new child
    /// node, a lone "}" pops back to the parent, and every other "Name: value" line becomes a
    /// property on the node at the top of the stack. Only the first colon splits name from value,
    /// so "Model: \"Model::Cube\", \"Mesh\" {" gives a node named Model with one unnamed property
    /// holding the quoted text before the brace.
    /// </summary>
    public bool LoadFromStream(System.IO.Stream S) {
        List<Node> Levels = new List<Node>(); // This is used to go back to the parent level if there is more nodes to load.
        Base = new Node(); // The base of the node structure.
        Base.Children = new List<Node>();
        Base.Name = "Document";
        Node CurrentLevel = Base; // Current Level of the base load.
        Levels.Add(CurrentLevel);

        Node.Property LastPropertyLevel = null; //The last property read, used for values that span several lines.

        TextReader TR = new StreamReader(S);
        String Line = TR.ReadLine(); // Reads the first line in the FBX file.
        while (Line != null) { //Looks to see there is other lines to load.
            Line = Line.Trim(); // Removes extra characters for a clean load to the node

            if (Line == string.Empty) { // Skips empty lines.
                Line = TR.ReadLine();
                continue;
            }
            if (Line[0] == ';') { // Skips comment lines.
                Line = TR.ReadLine();
                continue;
            }

            if (Line.Trim() == "}") { // Ends the reading property if one node previously has a } on the same level as its children
                Levels.RemoveAt(Levels.Count - 1); // Removes the last node level.
                CurrentLevel = Levels[Levels.Count - 1];
                Line = TR.ReadLine(); // Continue to the next line to read.
                continue;
            }

            // A line without a colon is treated as a continuation, such as a later line of a long
            // comma-separated array. It is appended unchanged to the last plain property read.
            int P = Line.IndexOf(":"); //Index of the end of the property name          : 
            if (P == -1) { // if no Property Name is found Add to the LastProperty Name to add to its property name.
                if (LastPropertyLevel != null)
                    LastPropertyLevel.Value += Line;

                Line = TR.ReadLine();
                continue;
            }

            string Name = Line.Substring(0, P); // String from index 0 to ":" 
            string Value = Line.Substring(P + 1).Trim(); // Value afterwards ending and cleaning any extras  " 3.5");

            bool MakeKey = false;

            P = Value.IndexOf("{"); // If there is an extra { its a new key and not a single property
            if (P != -1) {
                MakeKey = true;
                Value = Value.Substring(0, P).Trim();
            } else { // A single property of the current level.
                if (CurrentLevel.Properties == null) {
                    CurrentLevel.Properties = new List<Node.Property>();
                }

                LastPropertyLevel = new Node.Property(Name, Value);
                CurrentLevel.Properties.Add(LastPropertyLevel);
            }

            if (MakeKey) {
                Node N = new Node();
                // The header text before "{" is kept as a single property with an empty name. A
                // bare "Name: {" creates a node with no properties at all.
                if (Value != string.Empty) {
                    N.Properties = new List<Node.Property>();
                    N.Properties.Add(new Node.Property(string.Empty, Value));
                }
                N.Name = Name;

                if (CurrentLevel.Children == null) {
                    CurrentLevel.Children = new List<Node>();
                }
                CurrentLevel.Children.Add(N);

                CurrentLevel = N;
                Levels.Add(CurrentLevel);

            }
           
                Line = TR.ReadLine();
                continue;
            }

        // Always returns true, because malformed lines are skipped or appended rather than
        // reported.
        return true; // Done loading a FBX file Structure
    }

    /// <summary>
    /// Only the text form is accepted through this path; binary files have to go through
    /// LoadFromBinaryStream instead. The file is opened twice, once by IsBinary to check the header
    /// and once here to parse it.
    /// </summary>
    public bool LoadFBX(string Filename) {
        Objects.Clear(); //Clears the list for beginning of use

        if (IsBinary(Filename)) { //Checks to see if the FileType is ASCI or Binary - This is currently only ASCI
            Debug.LogError("FBX Load Error - Binary FBX Files Are Not Currently Supported!");
            return false;
        }

        System.IO.Stream S = File.Open(Filename, FileMode.Open); // Opens the stream of the FBX File.

        bool Return = LoadFromStream(S); //Pushes the Stream Back to the LoadFromStream Function
        S.Close(); // Closes the stream and Returns Bool to let us know of Valid File Load.

        return Return;
    }

    /// <summary>
    /// A named tree node. Properties and Children stay null until the parser first adds to them, so
    /// every walker below checks for null before iterating.
    /// </summary>
    public class Node {
        public string Name = ""; //Variable to hold the name of the string setting a default of ""
        public List<Property> Properties; // List for the list of properties
        public List<Node> Children; //List for the nodes below the current index


        //Constructor for an empty node
        public Node() {

        }

        //Resets the list of properties
        public void LoadProperties(string s) {
            StringBuilder SBS = new StringBuilder(); // string builder for the properties string
            Properties = new List<Property>(); // List of the properties for the current index of the Node

        }

        /// <summary>
        /// Walks the path one segment at a time. A segment naming a child moves into the first
        /// child with that name. Otherwise the first property of the current node with that name
        /// returns its raw value at once, quotes included. A segment that matches neither leaves
        /// the walk where it is, and a path that ends on a node yields an empty string. For
        /// "Objects/Model/Version", Objects and Model are entered as nodes and that Model's Version
        /// property is returned.
        /// </summary>
        public string Get(string Target, string Default = "") {
            string[] Parts = Target.Split('/'); // Holds parts of the target path to tell what node to look for and property

            Node Current = this;

            for (int P = 0; P < Parts.Length; P++) { // looks through the path to determine 

                bool Found = false;

                if (Current.Children != null) {
                    foreach (Node C in Current.Children) {
                        if (C.Name == Parts[P]) {
                            Found = true;
                            Current = C;
                            break;
                        }
                    }
                }

                if (!Found && Current.Properties != null) {
                    foreach (Property Prop in Current.Properties) {
                        if (Prop.Name == Parts[P])
                            return Prop.Value;
                    }
                }
            }
            //Default Set to ""
            return string.Empty;
        }

        /// <summary>
        /// Uses the same walk as Get but gathers the value of every property with the matching name
        /// instead of stopping at the first, and then carries on to later segments. For
        /// "Properties70/P" it enters Properties70 and returns the values of all its P lines.
        /// Returns null, not an empty array, when nothing matched.
        /// </summary>
        public string[] GetAllValues(string Target) {
            List<string> Found = new List<string>();
            string[] Parts = Target.Split('/');

            Node Current = this;

            for (int P = 0; P < Parts.Length; P++) {

                bool FoundNode = false;

                if (Current.Children != null) {
                    foreach (Node C in Current.Children) {
                        if (C.Name == Parts[P]) {
                            FoundNode = true;
                            Current = C;
                            break;
                        }
                    }
                }

                if (!FoundNode && Current.Properties != null) {
                    foreach (Property Prop in Current.Properties) {
                        if (Prop.Name == Parts[P])
                            Found.Add(Prop.Value);
                    }
                }

            }
            if (Found.Count == 0)
                return null;

            return Found.ToArray();
        }

        /// <summary>
        /// Follows the same walk and result rules as GetAllValues, but returns the Property objects
        /// so callers also see their names.
        /// </summary>
        public Node.Property[] GetAllProperties(string Target) {
            List<Node.Property> Found = new List<Node.Property>();
            string[] Parts = Target.Split('/');

            Node Current = this;

            for (int P = 0; P < Parts.Length; P++) {

                bool FoundNode = false;

                if (Current.Children != null) {
                    foreach (Node C in Current.Children) {
                        if (C.Name == Parts[P]) {
                            FoundNode = true;
                            Current = C;
                            break;
                        }
                    }
                }

                if (!FoundNode && Current.Properties != null) {
                    foreach (Property Prop in Current.Properties) {
                        if (Prop.Name == Parts[P])
                            Found.Add(Prop);
                    }
                }

            }
            if (Found.Count == 0)
                return null;

            return Found.ToArray();
        }

        /// <summary>
        /// Looks only at this node's own properties, never at its children. An empty or missing
        /// value gives Default. A value starting with a quote has its first and last characters
        /// removed, so "\"Cube\"" becomes Cube.
        /// </summary>
        public string GetProperty(string Target, string Default = "") { //Gets a specific string property of the current node
            if (Properties == null)
                return Default;

            foreach (Property P in Properties) {
                if (P.Name == Target) {
                    if (P.Value == null)
                        return Default;

                    if (P.Value.Length == 0)
                        return Default;

                    if (P.Value[0] == '\"')
                        return P.Value.Substring(1, P.Value.Length - 2);
                    return P.Value;
                }
            }
            return Default;
        }

        /// <summary>
        /// Follows child nodes only. A segment with no matching child is passed over and the walk
        /// stays put, and a node is returned only when the final segment matches. So "A/X/B" finds
        /// A's child B even if no X exists.
        /// </summary>
        public Node GetNode(string Target) { //Returns a specific node in the array if found.
            List<Node> Found = new List<Node>();
            string[] Parts = Target.Split('/');

            Node Current = this;

            for (int P = 0; P < Parts.Length; P++) {

                bool FoundNode = false;

                if (Current.Children == null)
                    return null;

                foreach (Node C in Current.Children) {
                    if (C.Name == Parts[P]) {
                        FoundNode = true;
                        Current = C;
                        if (P == Parts.Length - 1)
                            return Current;
                        break;
                    }
                }

            }

            return null;
        }

        public class Property { //Property Class within the current Node
            public string Name; //Property Name
            public string Value; // Property Value

            public Property(string N, string V) { //Constructor
                Name = N;
                Value = V;
            }
        }
    }


    /// <summary>
    /// Reads one binary record header and keeps its offsets, so callers can read the record's
    /// properties, jump to its children or skip it. The header holds three integers (end offset,
    /// property count, property list byte length) plus a one-byte name length. Each integer is 4
    /// bytes wide, or 8 when Wide is set.
    /// </summary>
    class BinaryRecord {
        /// <summary>
        /// Stream position where this header starts. StringifyBinary compares against it to detect
        /// a skip that did not move forward.
        /// </summary>
        public long Beginning;
        public string Name = string.Empty;
        public bool Wide;
        /// <summary>
        /// Absolute stream offset just past this record, children included.
        /// </summary>
        int EndPoint;
        int PropertyListLength;
        int PropertyCount;
        /// <summary>
        /// Offset right after the name, where the property list begins; children start at
        /// ChildPoint + PropertyListLength.
        /// </summary>
        long ChildPoint;

        public BinaryRecord() {
        }

        /// <summary>
        /// Reads PropertyCount typed values, each introduced by a one-byte type code, and renders
        /// them as text joined with ", ". Scalars are formatted with the invariant culture so
        /// decimal points survive the text parser. Codes from 'b' upward are arrays, whose elements
        /// are joined with "," and no spaces. An unrecognized code, including -1 at the end of the
        /// stream, ends the loop after seeking to the end of the property list.
        /// </summary>
        public string LoadPropertiesAsString(System.IO.Stream S) {
            StringBuilder SB = new StringBuilder();
            List<string> Results = new List<string>();

            for (int P = 0; P < PropertyCount; P++) {
                if (P > 0)
                    SB.Append(", ");
                int Type = S.ReadByte();

                if (Type == (int)'Y') {
                    byte[] Data = new byte[2];
                    S.Read(Data, 0, 2);
                    int V = BitConverter.ToInt16(Data, 0);
                    SB.Append(V.ToString());
                } else if (Type == (int)'C') {
                    int V = S.ReadByte();
                    if (V == 0)
                        SB.Append("false");
                    else
                        SB.Append("true");
                } else if (Type == (int)'I') {
                    byte[] Data = new byte[4];
                    S.Read(Data, 0, 4);
                    int V = BitConverter.ToInt32(Data, 0);
                    SB.Append(V.ToString());
                } else if (Type == (int)'F') {
                    byte[] Data = new byte[4];
                    S.Read(Data, 0, 4);
                    float V = BitConverter.ToSingle(Data, 0);
                    SB.Append(V.ToString(System.Globalization.CultureInfo.InvariantCulture));
                } else if (Type == (int)'D') {
                    byte[] Data = new byte[8];
                    S.Read(Data, 0, 8);
                    double V = BitConverter.ToDouble(Data, 0);
                    SB.Append(V.ToString(System.Globalization.CultureInfo.InvariantCulture));
                } else if (Type == (int)'S') {
                    byte[] Data = new byte[4];
                    S.Read(Data, 0, 4);
                    int Length = BitConverter.ToInt32(Data, 0);
                    if (Length >= 0 && Length <= S.Length - S.Position) {
                        Data = new byte[Length];
                        S.Read(Data, 0, Length);

                        for (int Z = 0; Z < Length - 1; Z++) {
                            // Only the first zero byte followed by a one byte is rewritten. So
                            // "A\0\1B" is rendered as "A::B", the double-colon form that the text
                            // parser keeps inside a value.
                            if (Data[Z] == 0 && Data[Z + 1] == 1) {
                                Data[Z] = (byte)':';
                                Data[Z + 1] = (byte)':';
                                break;
                            }
                        }
                        SB.Append("\"" + ASCIIEncoding.ASCII.GetString(Data) + "\"");
                    }
                } else if (Type == (int)'L') {
                    byte[] Data = new byte[8];
                    S.Read(Data, 0, 8);
                    long V = BitConverter.ToInt64(Data, 0);
                    SB.Append(V.ToString());
                } else if ((Type >= (int)'b')) {

                    // The array header holds the element count, the encoding and the byte length
                    // of the stored data. Encoding 1 means zlib-compressed; anything else is read
                    // as raw elements straight from S.
                    byte[] Data = new byte[12];
                    S.Read(Data, 0, 12);

                    int PropertyCount = BitConverter.ToInt32(Data, 0);
                    int EncodingType = BitConverter.ToInt32(Data, 4);
                    int CompressedLength = BitConverter.ToInt32(Data, 8);

                    Stream SinkStream = S; //Comverted to a stream we can pull out our information like a normal stream.

                    // Negative sizes, a length past the end of the stream, or a compressed length
                    // too short for the zlib wrapper disable reading. The code then falls through
                    // to the error path below.
                    if (PropertyCount < 0 || CompressedLength < 0 || CompressedLength > S.Length - S.Position || (EncodingType == 1 && CompressedLength < 6))
                        SinkStream = null;

                    // zlib data is a 2-byte header, a raw deflate body and a 4-byte checksum,
                    // which is why 6 is subtracted. The header is discarded so that DeflateStream,
                    // which reads raw deflate, sees only the body.
                    if (EncodingType == 1 && SinkStream != null) {
                        byte[] CompressedData = new byte[CompressedLength];
                        int ZLB = S.ReadByte();
                        ZLB = S.ReadByte();
                        S.Read(CompressedData, 0, CompressedLength - 6);
                        System.IO.MemoryStream Memory = new MemoryStream(CompressedData);

                        SinkStream = new System.IO.Compression.DeflateStream(Memory, CompressionMode.Decompress, false);

                        //Skips the checksum after the compressed data.
                        Data = new byte[4];
                        S.Read(Data, 0, 4); //Reading through the stream
                    }

                    if (SinkStream != null) {
                        StringBuilder SS = new StringBuilder();

                        if (Type == 'd') {
                            Data = new byte[8];
                            for (int Z = 0; Z < PropertyCount; Z++) {
                                if (!ReadFully(SinkStream, Data, 8))
                                    break;
                                double V = BitConverter.ToDouble(Data, 0);
                                if (Z != 0)
                                    SS.Append(",");
                                // "0.####" keeps at most four decimals and drops trailing zeros,
                                // so 1.234567 prints as 1.2346 and 2.0 prints as 2.
                                SS.Append(V.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }

                        if (Type == 'f') {
                            Data = new byte[4];
                            for (int Z = 0; Z < PropertyCount; Z++) {
                                if (!ReadFully(SinkStream, Data, 4))
                                    break;
                                float V = BitConverter.ToSingle(Data, 0);
                                if (Z != 0)
                                    SS.Append(",");
                                SS.Append(V.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }

                        if (Type == 'i') {
                            Data = new byte[4];
                            for (int Z = 0; Z < PropertyCount; Z++) {
                                if (!ReadFully(SinkStream, Data, 4))
                                    break;
                                int V = BitConverter.ToInt32(Data, 0);
                                if (Z != 0)
                                    SS.Append(",");
                                SS.Append(V);
                            }
                        }
                        if (Type == 'l') {
                            Data = new byte[8];
                            for (int Z = 0; Z < PropertyCount; Z++) {
                                if (!ReadFully(SinkStream, Data, 8))
                                    break;
                                long V = BitConverter.ToInt64(Data, 0);
                                if (Z != 0)
                                    SS.Append(",");
                                SS.Append(V);
                            }
                        }

                        // Booleans become 1 or 0, and reading stops early if the stream runs out.
                        if (Type == 'b') {
                            int Adv = 0;
                            for (int Z = 0; Z < PropertyCount; Z++) {
                                Adv = SinkStream.ReadByte();
                                if (Adv < 0)
                                    break;
                                if (Z != 0)
                                    SS.Append(",");
                                if (Adv != 0)
                                    SS.Append("1");
                                else
                                    SS.Append("0");
                            }

                        }

                        SB.Append(SS);

                        // A successfully read array skips the scalar check and the error path
                        // below.
                        continue;
                    }
                    else
                        Console.WriteLine("Unable to deflate compressed stream.");
                }
                // Scalar codes were fully handled above. Reaching the lines after this means the
                // code was unrecognized or an array could not be read.
                if (Type < (int)'b' && "YCIFDSL".IndexOf((char)Type) != -1)
                    continue;
                Console.WriteLine("ERROR: Unable to interpret binary property type " + Type);
                S.Seek(ChildPoint + PropertyListLength, System.IO.SeekOrigin.Begin);
                break;
            }


            return SB.ToString();
        }

        /// <summary>
        /// Stream.Read, and DeflateStream in particular, may return fewer bytes than requested.
        /// This loops until Count bytes arrive and returns false if the stream ends first, which
        /// lets the array loops stop on truncated data.
        /// </summary>
        private static bool ReadFully(System.IO.Stream S, byte[] Buffer, int Count) {
            int Total = 0;
            while (Total < Count) {
                int N = S.Read(Buffer, Total, Count - Total);
                if (N <= 0)
                    return false;
                Total += N;
            }
            return true;
        }

        /// <summary>
        /// Moves to the first child record. With an empty list nothing is done, because after Load
        /// the stream already sits at ChildPoint.
        /// </summary>
        public void SkipProperties(System.IO.Stream S) {
            if (PropertyListLength > 0) {
                S.Seek(ChildPoint + PropertyListLength, System.IO.SeekOrigin.Begin);
            }
        }

        /// <summary>
        /// EndPoint is absolute, so this lands after the record no matter how much of it was read.
        /// </summary>
        public void SkipChildNodes(System.IO.Stream S) {
            S.Seek(EndPoint, System.IO.SeekOrigin.Begin);
        }

        public void Skip(System.IO.Stream S) {
            SkipChildNodes(S);
        }

        public bool HasProperties() {
            if (PropertyListLength > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Children exist only when the property list does not reach the record's end. For example,
        /// ChildPoint 100, list length 20 and EndPoint 120 mean there are no children.
        /// </summary>
        public bool HasChildNodes() {
            if (ChildPoint + PropertyListLength == EndPoint)
                return false;
            return true;
        }


        /// <summary>
        /// Reads 3 * W + 1 header bytes, 13 normally or 25 when Wide is set, then the name. A zero
        /// name length leaves Name empty, which callers treat as the end of a child list.
        /// </summary>
        public void Load(System.IO.Stream S) {
            Name = string.Empty;
            Beginning = S.Position;
            int W = Wide ? 8 : 4; //Width of each header field
            byte[] T = new byte[3 * W + 1];
            S.Read(T, 0, 3 * W + 1);
            EndPoint = Wide ? (int)BitConverter.ToInt64(T, 0) : BitConverter.ToInt32(T, 0);
            PropertyCount = Wide ? (int)BitConverter.ToInt64(T, W) : BitConverter.ToInt32(T, W);
            PropertyListLength = Wide ? (int)BitConverter.ToInt64(T, 2 * W) : BitConverter.ToInt32(T, 2 * W);
            int NameLength = (int)T[3 * W];

            if (NameLength != 0) {
                byte[] D = new byte[NameLength];
                S.Read(D, 0, NameLength);
                Name = ASCIIEncoding.ASCII.GetString(D);
            }

            ChildPoint = S.Position;
        }
    }

}
