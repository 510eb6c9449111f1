/*
 * Builds a temporary 360 scene from a texture at a parsed position, angle and transparency, then
 * finishes immediately.
 */
using UnityEngine;

using static ScriptSystem2;

public class scriptshow360 : ScriptStep
{
		public string Position = "0,0,0";
		public string Texture = string.Empty;
		public string Angle = "0";
		public string Transparency = "0.4"; // Default transparency to a useable setting

		public override void Begin ()
		{
				base.Begin ();
				
				Vector3 pos = ParsePosition (Position);
				// The parsed position is in ARDI coordinates and is converted to Unity space
				// before the scene is built.
				pos = EnvironmentConstraints.ARDIToUnity (pos);

				float angle = ParseFloat (this.Angle, string.Empty, null, string.Empty);
				float trans = ParseFloat( this.Transparency, string.Empty, null, string.Empty );

				
				View360.SceneBuilder360.CreateTemporaryScene (pos, this.Texture, angle, trans);
				Finished ();
		}
}
