/*
 * Drives a GameObject's local rotation as three channels, the X, Y and Z Euler angles. Channel
 * writes go into a cached vector and reach the transform only when Apply runs.
 */
using UnityEngine;

namespace LAnim
{
	public class RotationApplier : ILAnimationApplier
	{
		private GameObject Target;

		/// <summary>
		/// Seeded from the target's current angles in SetGameObject, so channels that are never set
		/// keep their existing rotation.
		/// </summary>
		private Vector3 Values = Vector3.zero;

		public RotationApplier(GameObject Tg)
		{
			SetGameObject(Tg);
		}

		public void Apply()
		{
			Target.transform.localRotation = Quaternion.Euler(Values);
		}

		public float GetChannel(int Channel)
		{
			switch (Channel)
			{
				case 0:
					// Reads the live transform rather than the cache, so values set but not yet
					// applied are not seen here.
					return Target.transform.localRotation.eulerAngles.x;
				case 1:
					return Target.transform.localRotation.eulerAngles.y;
				case 2:
					return Target.transform.localRotation.eulerAngles.z;
			}
			// Any channel outside 0 to 2 gives -1.
			return (-1.0f);
		}

		public int GetChannelCount()
		{
			return (3);
		}

		public int MapName(string Name)
		{
			switch(Name)
			{
				case "X":
					return 0;
				case "Y":
					 return 1;
				case "Z":
					return 2;
			}
			return (-1);
		}

		public void SetChannel(int Channel, float Value)
		{
			Values[Channel] = Value;
		}

		public void SetGameObject(GameObject GO)
		{
			Target = GO;
			Values = GO.transform.localRotation.eulerAngles;
		}
	}
}
