/*
 * Configures a LongWallBehaviour3 from string-valued settings. Apply attaches the component to
 * this object, converts numeric and boolean settings with ParseFloat or ParseBool, and copies the
 * path and relationship strings unchanged. It then records the component in Internals and returns
 * them as a Created result.
 */
using UnityEngine;

public class DynamicLongwallPush : DynamicBehaviour
{
	public string Target;
	public string Relationship = "Profile";
	public string Forward = "0,0,1";
	public string Multiplier = "0.001";
	public string MaxExtension = "900";
	public string Inverted = "1";
	public string PressureThreshold = "200";
	public string SnakeLength = "10";
	public string BasePath = "Relay Bar/Base";
	public string ExtensionPath = string.Empty;
	public string PressureDepth = "2";
	public string Deadband = "0";
	public string ConstraintAngle = "12";
	public string Correct = "no";
	public string InvertAngle = "no";


	public override Created Apply() {
		GameObject obj = gameObject;
		// If there is no game object, nothing is added, and the result holds only what Internals
		// already contained.
		if(obj != null) {
			LongWallBehaviour3 longwall = obj.AddComponent<LongWallBehaviour3>();
			longwall.Relationship = Relationship;
			longwall.WorldMultiplier = ParseFloat(Multiplier, string.Empty, null, string.Empty);
			longwall.InvertedPush = ParseBool(Inverted, string.Empty, null);
			longwall.MaxStroke = ParseFloat(MaxExtension, string.Empty, null, string.Empty);
			longwall.SetThreshold = ParseFloat(PressureThreshold, string.Empty, null, string.Empty);
			// The value is parsed as a float and then truncated toward zero by the int cast, so
			// "10.7" gives 10.
			longwall.MinSnakeLength = (int)ParseFloat(SnakeLength, string.Empty, null, string.Empty);
			longwall.RelativeExtension = ExtensionPath;
			longwall.Deadband = ParseFloat(Deadband, string.Empty, null, string.Empty);
			longwall.BasePath = BasePath;
			longwall.Correct = ParseBool(Correct, string.Empty, null);
			longwall.ConstraintAngle = ParseFloat(ConstraintAngle, string.Empty, null, string.Empty);
			longwall.InvertAngle = ParseBool(InvertAngle, string.Empty, null);
			Internals.Add(longwall);
		}
		return new Created(Internals.ToArray(), null);
	}
}
