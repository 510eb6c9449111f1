using UnityEngine;

// A target that LAnim keyframes drive: a set of numbered float channels
// (eg. X,Y,Z of a transform) that are set one by one, then applied together.
public interface ILAnimationApplier
{
	// Push the channel values set so far onto the target.
	void Apply();

	// Current value of a channel on the target.
	float GetChannel(int Channel);

	int GetChannelCount();

	// Channel number for a channel name ("X", "Y", "Z"), -1 if unknown.
	int MapName(string Name);

	void SetChannel(int Channel, float Value);

	void SetGameObject(GameObject GO);
}
