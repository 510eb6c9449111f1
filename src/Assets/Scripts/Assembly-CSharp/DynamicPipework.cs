/*
 * Gathers entries from the inherited other map whose keys read point followed by a number, and
 * joins their values with spaces in ascending numeric order into points. It then passes points and
 * the parsed relationship to the active camera's EditorMode to build pipe elements, returning
 * their game objects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using PipeSystem;

public class DynamicPipework : DynamicBehaviour {

	public string points = string.Empty;

	public string rel = string.Empty;
	
	public override DynamicBehaviour.Created Apply() {
		ARDIServer ARDI = DataCore.GetCore().GetComponent<ARDIServer>();
        rel = ParseRelationship(rel);

        Dictionary<int, string> Pts = new Dictionary<int, string>();

        int high = -1;
        foreach(KeyValuePair<string,string> KVP in other) {
            string TrueKey = KVP.Key.ToLower();
            if(TrueKey.Length > 5) {
                // Keys are lowercased first, so this match ignores case; a non-numeric suffix such
                // as "points" or a repeated number throws inside the try and that entry is
                // dropped.
                if(TrueKey.Substring(0, 5) == "point") {
                    try {
                        int num = int.Parse(TrueKey.Substring(5));

                        if (num > high)
                            high = num;

                        Pts.Add(num,KVP.Value);
                    }
                    catch { }
                }
            }
        }
        StringBuilder finale = new StringBuilder();
        int count = 0;
        // Gaps in the numbering are skipped, so point2 and point5 give "a b".
        if (!Pts.ContainsKey(0))
            count = 1;

        for(; count <= high; count++) {
            if(!Pts.ContainsKey(count))
                continue;
            if(finale.Length > 0)
                finale.Append(" ");

            finale.Append(Pts[count]);
        }
        // With no point keys found, points keeps whatever value it already had.
        if(finale.Length > 0)
            points = finale.ToString();
        VRCameraState.ActiveCam.GetComponent<EditorMode>().PipeRelationship = rel;
		PipeSystem_SuperpipeElement[] output = VRCameraState.ActiveCam.GetComponent<EditorMode>().GeneratePipeFromString(points);
		
		List<GameObject> outwork = new List<GameObject>();
		foreach(PipeSystem_SuperpipeElement element in output) {
			outwork.Add(element.gameObject);
		}
		return new DynamicBehaviour.Created(Internals.ToArray(),outwork.ToArray());
	}
}
