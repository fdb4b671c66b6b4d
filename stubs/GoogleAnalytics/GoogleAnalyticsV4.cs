// Stand-in for the Google Analytics V4 plugin (GoogleAnalyticsV4 MonoBehaviour): reports the session, screens, events and exceptions on the console.
using System;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
	static GoogleAnalyticsV4 instance;

	public bool enableAdId;
	bool reportExceptions;

	// Sends uncaught exceptions (exception log messages) as fatal exception hits.
	public bool UncaughtExceptionReporting
	{
		get { return reportExceptions; }
		set
		{
			Application.logMessageReceived -= OnLog;
			if (value) Application.logMessageReceived += OnLog;
			reportExceptions = value;
		}
	}

	// The scene's tracker, or a new one kept across scenes.
	public static GoogleAnalyticsV4 getInstance()
	{
		if (!instance)
		{
			instance = FindObjectOfType<GoogleAnalyticsV4>();
			if (!instance)
			{
				var go = new GameObject("GAv4");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<GoogleAnalyticsV4>();
			}
		}
		return instance;
	}

	void OnLog(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception) LogException(condition + "\n" + stackTrace, true);
	}

	void OnDestroy() => Application.logMessageReceived -= OnLog;

	static void Hit(string hit) => Console.WriteLine("[GA] " + hit);

	public void StartSession() => Hit("session start");
	public void LogScreen(string title) => Hit("screen " + title);
	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) => Hit("event " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
	public void LogException(string exceptionDescription, bool isFatal = false) => Hit((isFatal ? "fatal " : "") + "exception " + exceptionDescription);
}
