/*
 * Holds one measured property for sorting: its descriptive strings, a SharedProperty and a live
 * flag. Records sort by type score, then group, class score, source, type and finally name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class MeasurementPoint : IComparable<MeasurementPoint> {
	public string Name;
	public string Source;
	public string Group;
	public string Type;
	public string Class;
	public SharedProperty Prop;
	public bool Live;
	public int PropID;

	/// <summary>
	/// Ranks a type string for sorting; higher scores sort later, e.g. TEXT (100) before WARNINGS
	/// (9999), and unknown types score 0.
	/// </summary>
	public static int GetTypeScore(string s) {
		switch (s) {
			case "ID" : return 9998;
			case "TEXT" : return 100;
			case "URL" : return 9900;
			case "FETCHURL" : return 9900;
			case "IPADDRESS" : return 50;
			case "ASSETREF" : return 1;
			case "WARNINGS" : return 9999;
			case "FETCHPAGE" : return 500;
			case "STATUSPAGE" : return 500;
			default : return 0;
		}
	}

	/// <summary>
	/// Only "secondary" scores above zero (99), so it sorts after every other class within a group.
	/// </summary>
	public static int GetClassScore(string s) {
		switch (s) {
			case "local" : return 0;
			case "secondary" : return 99;
			default : return 0;
		}
	}

	/// <summary>
	/// URL and FETCHURL both score 9900, so they tie on the first key and fall through to Group.
	/// </summary>
	public int CompareTo(MeasurementPoint other) {
		int Retval = 0;

		int a = GetTypeScore(Type);
		int b = GetTypeScore(other.Type);
		Retval = a.CompareTo(b);
		if (Retval != 0) { return Retval; }

		Retval = Group.CompareTo(other.Group);
		if (Retval != 0) { return Retval; }

		a = GetClassScore(Class);
		b = GetClassScore(other.Class);
		Retval = a.CompareTo(b);
		if (Retval != 0) { return Retval; }

		Retval = Source.CompareTo(other.Source);
		if (Retval != 0) { return Retval; }
		Retval = Type.CompareTo(other.Type);
		if (Retval != 0) { return Retval; }
		Retval = Name.CompareTo(other.Name);
		if (Retval != 0) { return Retval; }
		return Retval;
	}
}
