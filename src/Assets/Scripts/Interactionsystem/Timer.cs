/*
 * Turns elapsed game time into a 0–1 Percentage per named timer, which GUIEffects.FadeIn reads as
 * GUI alpha. TimerSet owns the timers by name, and its Update advances each one whose StartTime is
 * not -1. Timer holds the shared state changes, and each subclass's Update computes Percentage and
 * State.
 */
using UnityEngine;
using System.Collections.Generic;
public class TimerSet{
	public Dictionary<string,Timer> Timers = new Dictionary<string, Timer>();

	public Timer GetTimer(string s){
		if(Timers.ContainsKey(s)){
			return Timers[s];
		}
		return null;
	}

	public void Update(){
		// A new LinearTimer holds -2, not -1, so it is still visited here and takes its real start
		// time on its first update.
		foreach(KeyValuePair<string, Timer> KVP in Timers){
			if(KVP.Value.StartTime != -1){
				KVP.Value.Update();
			}
		}
	}

	/// <summary>
	/// Throws on a name already in use, as Dictionary.Add does.
	/// </summary>
	public LinearTimer AddLinear(string Name, float Duration){
		LinearTimer LT = new LinearTimer(Duration);
		Timers.Add(Name, LT);
		return LT;
	}

	public ReverseLinearTimer AddReverse(string Name, float Duration){
		ReverseLinearTimer LT = new ReverseLinearTimer(Duration);
		Timers.Add(Name, LT);
		return LT;
	}

	public SmoothTimer AddSmooth(string Name, float Duration){
		SmoothTimer LT = new SmoothTimer(Duration);
		Timers.Add(Name, LT);
		return LT;
	}

	/// <summary>
	/// Get-or-create: only the first call for a name makes and starts a timer, and later calls
	/// ignore Duration.
	/// </summary>
	public Timer LinearTiming(string Name, float Duration){
		if(Timers.ContainsKey(Name)){
			return Timers[Name];
		}else{
			Timer LT = new LinearTimer(Duration);
			Timers.Add(Name, LT);
			LT.Start();
			return LT;
		}
	}

	public void KillTimer(string Name){
		Timers.Remove(Name);
	}

	public void StartSection(string Name, Timer T){
		Timers.Add(Name, T);
	}

	public void Reverse(string Name, float Duration){
		if(Timers.ContainsKey(Name)){
			Timer T = Timers[Name];
			if(T.State != Timer.TimerState.falling){
				T.Reverse();
			}
		}
	}

	public bool DrawSection(string Name){
		if(Timers.ContainsKey(Name)){
			return true; 
		}
		return false;
	}

	public Timer this[string s]
     {
         get { return GetTimer(s); }
     }
}

public abstract class Timer{
	public enum TimerState{unused, rising, high, falling, low}
	/// <summary>
	/// The linear timers do not clamp this, so Duration 1 with 1.2 s elapsed gives 1.2 for that
	/// frame.
	/// </summary>
	public float Percentage;
	public TimerState State;
	public abstract bool Update();
	public float StartTime = -1f;
	public float Duration = 1f;

	/// <summary>
	/// Only low counts as not started, so the default unused state reads as started.
	/// </summary>
	public bool HasStarted{
		get{if(State == TimerState.low){
				return false;
			}
			return true;
		}
	}

	public bool HasFinished{
		get{
			if(State == TimerState.high){
				return true;
			}else if(State == TimerState.low){
				return true;
			}
			return false;
		}
	}

	public void Start(){
		State = TimerState.rising;
		Percentage = 0f;
		StartTime = Time.time;
	}

	public void Stop(){
		State = TimerState.high;
		Percentage = 1f;
		StartTime = 1f;
	}

	public void Upwards(){
		// Ignored while already rising or at the top, so calling it every frame does not restart
		// the clock.
		if(State != TimerState.high && State != TimerState.rising && Percentage != 1f){
			State = TimerState.rising;
			StartTime = Time.time;
		}
	}

	public void Downwards(){
		if(State != TimerState.low && State != TimerState.falling && Percentage != 0f){
			State = TimerState.falling;
			StartTime = Time.time;
		}
	}

	public void Reset(){
		State = TimerState.low;
		Percentage = 0f;
		StartTime = -1;
	}

	public void Reverse(){
		State = TimerState.falling;
		Percentage = 1f;
		StartTime = Time.time;
	}
}

public class LinearTimer : Timer{
	public LinearTimer(float Dur){
		Duration = Dur;
		StartTime = -2;
	}
	
	/// <summary>
	/// Rising returns false until the frame it reaches 1, falling returns true until it reaches 0,
	/// and low returns false. Other states, such as unused, return true without touching
	/// Percentage.
	/// </summary>
	public override bool Update(){
		if(StartTime == -1){
			return false;
		}
		if(StartTime == -2){
			StartTime = Time.time;
		}
		if(State == TimerState.rising){
			// Duration 2 and 0.5 s elapsed gives 0.25.
			Percentage = (Time.time - StartTime)/Duration;
			if(Percentage >= 1){
				StartTime = -1;
				State = TimerState.high;
				return true;
			}
			return false;
		}else if(State == TimerState.falling){
			Percentage = 1f - ((Time.time - StartTime)/Duration);
			if(Percentage <= 0){
				State = TimerState.low;
				StartTime = -1;
				return false;
			}
			return true;
		}else if(State == TimerState.low){
			return false;
		}
		return true;
	}
}

public class ReverseLinearTimer : Timer{
	public ReverseLinearTimer(float Dur){
		Duration = Dur;
		StartTime = Time.time;
	}
	public override bool Update(){
		if(StartTime == -1){
			return false;	
		}
		Percentage = 1-((Time.time - StartTime)/Duration);
		if(Percentage <= 0){
			State = TimerState.high;
			return true;
		}
		return false;

	}
}

public class SmoothTimer : Timer{
	public bool Done = false;
	
	public SmoothTimer(float Dur){
		Duration = Dur;
		StartTime = Time.time;
	}
	public override bool Update(){
		if(StartTime == -1){
			return false;	
		}
		// SmoothStep clamps its input and eases it, so a quarter of Duration gives 0.15625 and the
		// end gives exactly 1.
		Percentage = Mathf.SmoothStep(0, 1, (Time.time - StartTime)/Duration);
		if(Percentage >= 1){
			State = TimerState.high;
			return true;
		}
		return false;
	}
}

public class GUIEffects{
	public static bool FadeIn(Timer T){
		if(T == null){
			return false;
		}
		// Returns false without touching GUI.color when the timer is missing or low.
		if(!T.HasStarted){
			return false;
		}
		 
		GUI.color = new Color(1, 1, 1, T.Percentage);
		return true;
	}
}
