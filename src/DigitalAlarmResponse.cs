using UnityEngine;

// Puts an asset into alarm while a digital alert property equals AlarmIf:
// shows the alarm shader and animation on it and lists the alarm with the AlarmManager.
// Made by the builders for each alert of an asset (<alerts> of the asset detail).
public class DigitalAlarmResponse : MonoBehaviour, ISharedPropertyUser
{
	public string Property;			// The alert's state property
	public string AlarmName;
	public string ARDIID;			// ARDI id of the alert (/alert/{ARDIID} on the server)
	public Shader AlarmShader;
	public string AlarmAnimation;	// Legacy animation clip played while in alarm
	public float AlarmIf = 1;
	public int Priority = 10;		// Shader priority over other responses

	public bool InAlarm;

	private LatePropertyBinding Prop;
	private AlarmDetail Det = new AlarmDetail();

	void Start()
	{
		Prop = InteractionSystem.DependLate(gameObject, this, Property);
		if (Prop.OK)
		{
			PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		if (Prop == null || Prop.Prop == null)
		{
			return;
		}
		float V = Prop.Prop.AsFloat;
		if (float.IsNaN(V))
		{
			return;
		}

		bool Alarm = (V == AlarmIf);
		if (Alarm == InAlarm)
		{
			return;
		}
		InAlarm = Alarm;
		if (Alarm)
		{
			AlarmOn();
		}
		else
		{
			AlarmOff();
		}
	}

	private void AlarmOn()
	{
		if (AlarmShader != null)
		{
			ShaderHistory.AssignShader(gameObject, AlarmShader, this, true, Priority, true);
		}
		Animation A = GetComponent<Animation>();
		if (A != null && AlarmAnimation != null && AlarmAnimation != string.Empty)
		{
			A.Play(AlarmAnimation);
		}

		Identity I = GetComponent<Identity>();
		Det.Name = AlarmName + " on " + ((I == null) ? gameObject.name : I.Name);
		Det.Comment = string.Empty;
		Det.Type = "Alert";
		Det.Stamp = Time.time;
		Det.Priority = AlarmDetail.AlarmPriority.Critical;
		Det.State = AlarmDetail.AlarmState.Alarm;
		Det.Origin = gameObject;
		Det.Offset = Vector3.zero;
		Renderer R = GetComponentInChildren<Renderer>();
		if (R != null)
		{
			Det.Offset = R.bounds.center - transform.position;
		}
		AlarmManager.Alarm(Det);
	}

	private void AlarmOff()
	{
		if (AlarmShader != null)
		{
			ShaderHistory.Unassign(gameObject, this, true);
		}
		Animation A = GetComponent<Animation>();
		if (A != null && AlarmAnimation != null && AlarmAnimation != string.Empty)
		{
			A.Stop(AlarmAnimation);
		}
		AlarmManager.Remove(Det);
	}

	void OnDestroy()
	{
		if (InAlarm)
		{
			AlarmManager.Remove(Det);
		}
	}
}
