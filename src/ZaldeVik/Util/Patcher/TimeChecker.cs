/*
 * Measures how long the app has been in focus, subtracts the time spent unfocused, and keeps the
 * result in PlayerPrefs. The first access to Instance creates a persistent object that sends the
 * last session's saved value as a "tts" event and resets it. Focus changes update the value, so it
 * is current whenever the app loses focus.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeVik.Util.Patcher
{
    public class TimeChecker : MonoBehaviour
    {
        private static TimeChecker instance;
        private const string timeKey = "timechecker_time";

        public static TimeChecker Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject obj = new GameObject("TimeChecker");
                    DontDestroyOnLoad(obj);
                    instance = obj.AddComponent<TimeChecker>();
                    instance.SendPreviousLog();
                }

                return instance;
            }
        }

        float savedTime
        {
            get => PlayerPrefs.GetFloat(timeKey, 0);
            set => PlayerPrefs.SetFloat(timeKey, value);
        }

        float lastPausedTime;
        List<float> pausedTimes = new List<float>();

        void SendPreviousLog()
        {
            Debug.Log("last tts : " + savedTime);
            // A saved value of 1 second or less counts as nothing to report; zero is the reset
            // state.
            if (savedTime > 1)
            {
                Dictionary<string, object> data = new Dictionary<string, object>
                {
                    {"stime", (int) savedTime}
                };
                StartCoroutine(LogSender.SendEventLog("tts", data));
                savedTime = 0;
            }
        }

        void OnApplicationFocus(bool focus)
        {
            if (focus)
            {
                // A positive lastPausedTime means focus was lost earlier, so the gap until now is
                // recorded as paused time.
                if (lastPausedTime > float.Epsilon)
                {
                    float newPausedTime = Time.time;
                    pausedTimes.Add(newPausedTime - lastPausedTime);
                }
            }
            else
            {
                // Example: focus lost at 100 s and regained at 160 s stores a 60 s gap; losing
                // focus again at 200 s saves 200 - 60 = 140.
                var time = Time.time;
                lastPausedTime = time;
                foreach (var pausedTime in pausedTimes)
                {
                    time -= pausedTime;
                }

                savedTime = time;
            }
        }
    }
}
