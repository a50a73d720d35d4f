using System;
using System.Diagnostics;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;

public class EditorDebug {
	public static void Log(object log) {
#if IS_PARSING
		Debug.Log(log);
#endif
	}
	public static void LogError(object log) {
#if IS_PARSING
		Debug.LogError(log);
#endif
	}
	public static void LogWarning(object log) {
#if IS_PARSING
		Debug.LogWarning(log);
#endif
	}
	public static void Assert(bool log) {
#if IS_PARSING
		Debug.Assert(log);
#endif
	}
	public static void LogAssertion(object log) {
#if IS_PARSING
		Debug.LogAssertion(log);
#endif
	}
	public static void LogException(Exception log) {
#if IS_PARSING
		Debug.LogException(log);
#endif
	}
}
