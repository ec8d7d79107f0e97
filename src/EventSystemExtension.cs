/*
 * A static notification hub shared by the whole simulator. The UnityEvent fields can be invoked by
 * any class, but the Action events can be raised only through their Trigger methods, because C#
 * lets only the declaring class invoke an event. Every subscription lasts for the whole process
 * and keeps its target reachable until it is removed.
 */
using System;
using UnityEngine.Events;

/// <summary>
/// Simulator-wide events. The UnityEvents are raised by their owners; each TriggerX raises the
/// static event X for whoever listens.
/// </summary>
public static class EventSystemExtension
{
	#region Params
	public static UnityEvent StartInspHold = new UnityEvent();
	public static UnityEvent StartExpHold = new UnityEvent();
	public static UnityEvent EndInspHold = new UnityEvent();
	public static UnityEvent EndExpHold = new UnityEvent();
	public static UnityEvent EndedEditingHotControl = new UnityEvent();

	public static event Action<string> ParamLiveRefresh;
	public static event Action<int> ChangeTrendCursorMode;
	public static event Action<float> ChangeTimeScale;
	public static event Action ResetCurves;
	public static event Action ParamRefresh;
	public static event Action ChangeChapter;
	#endregion

	#region Methods
	public static void TriggerParamLiveRefresh(string value)
	{
		// The null-conditional call makes a trigger with no subscribers do nothing. Handlers run
		// synchronously in subscription order, and an exception in one handler stops the rest.
		ParamLiveRefresh?.Invoke(value);
	}

	public static void TriggerChangeTrendCursorMode(int mode)
	{
		ChangeTrendCursorMode?.Invoke(mode);
	}

	public static void TriggerChangeTimeScale(float timeScale)
	{
		ChangeTimeScale?.Invoke(timeScale);
	}

	public static void TriggerResetCurves()
	{
		ResetCurves?.Invoke();
	}

	public static void TriggerParamRefresh()
	{
		ParamRefresh?.Invoke();
	}

	public static void TriggerChangeChapter()
	{
		ChangeChapter?.Invoke();
	}
	#endregion
}
