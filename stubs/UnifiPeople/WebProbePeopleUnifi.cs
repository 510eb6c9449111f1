// Stand-in for the Unifi people probe (location feed of people's devices on a Unifi wireless network): the
// WebProbePeopleUnifi component on DataCore that MapUI, PeopleList and RealSigninBoard read.
// No Unifi network is to be had, so the positions come from a data file, re-read every few seconds:
// path from the DataFile field, else the UNIFI_PEOPLE_FILE environment variable, else PlayerPrefs "UnifiPeopleFile".
// One person a line: "name,x,y,z[,#RRGGBB]" (Unity world position; blank lines and lines starting with '#' skipped).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public class WebProbePeopleUnifi : MonoBehaviour
{
    public class PersonLocation
    {
        public int InstanceID;      // Stable per person while the feed runs
        public string Name;
        public Vector3 Location;
        public Color Colour;
    }

    public string DataFile = string.Empty;
    public float UpdateInterval = 3f;

    public List<PersonLocation> People = new List<PersonLocation>();
    public bool Connected;

    private float LastUpdate = -1000f;
    private Dictionary<string, int> IDs = new Dictionary<string, int>();
    private int NextID = 1;

    static readonly Color[] Palette = { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, new Color(1f, 0.5f, 0f), Color.white };

    void Update()
    {
        if (Time.time - LastUpdate < UpdateInterval)
            return;
        LastUpdate = Time.time;

        string Path = DataFile;
        if (string.IsNullOrEmpty(Path))
            Path = Environment.GetEnvironmentVariable("UNIFI_PEOPLE_FILE");
        if (string.IsNullOrEmpty(Path))
            Path = PlayerPrefs.GetString("UnifiPeopleFile", string.Empty);

        if (string.IsNullOrEmpty(Path) || !File.Exists(Path))
        {
            Connected = false;
            People.Clear();
            return;
        }

        List<PersonLocation> Found = new List<PersonLocation>();
        try
        {
            foreach (string Raw in File.ReadAllLines(Path))
            {
                string Line = Raw.Trim();
                if (Line == string.Empty || Line.StartsWith("#"))
                    continue;
                string[] Bits = Line.Split(',');
                if (Bits.Length < 4)
                    continue;

                PersonLocation PL = new PersonLocation();
                PL.Name = Bits[0].Trim();
                PL.Location = new Vector3(
                    float.Parse(Bits[1], CultureInfo.InvariantCulture),
                    float.Parse(Bits[2], CultureInfo.InvariantCulture),
                    float.Parse(Bits[3], CultureInfo.InvariantCulture));

                int ID;
                if (!IDs.TryGetValue(PL.Name, out ID))
                {
                    ID = NextID++;
                    IDs.Add(PL.Name, ID);
                }
                PL.InstanceID = ID;

                string Hex = Bits.Length > 4 ? Bits[4].Trim().TrimStart('#') : string.Empty;
                int RGB;
                if (Hex.Length == 6 && int.TryParse(Hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out RGB))
                    PL.Colour = new Color(((RGB >> 16) & 255) / 255f, ((RGB >> 8) & 255) / 255f, (RGB & 255) / 255f, 1f);
                else
                    PL.Colour = Palette[ID % Palette.Length];

                Found.Add(PL);
            }
            People = Found;
            Connected = true;
        }
        catch (Exception E)
        {
            Debug.LogWarning("People file " + Path + " unreadable: " + E.Message);
            Connected = false;
        }
    }
}
