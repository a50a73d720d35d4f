// Stand-in for Firebase messaging and analytics (a push service, not rebuilt): the dependency
// check answers available and starts messaging, which delivers this device's token on the frame
// loop once a TokenReceived handler is attached (once per run); topic requests are recorded.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
    }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            Messaging.FirebaseMessaging.Start();
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void SetAnalyticsCollectionEnabled(bool enabled) { }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public string From { get; internal set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; internal set; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; internal set; }
    }

    public static class FirebaseMessaging
    {
        /// <summary>Topic requests in order: "+topic" subscribes, "-topic" unsubscribes.</summary>
        internal static List<string> topics = new List<string>();

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>
        /// Delivers the token on the frame loop once a handler is attached. Handlers are attached
        /// from any thread (the dependency check's continuation runs on the thread pool), so the
        /// first frame waits briefly for them, as web requests wait for their answers.
        /// </summary>
        internal static void Start()
        {
            bool waited = false;
            Action deliver = null;
            deliver = () =>
            {
                if (!waited)
                {
                    waited = true;
                    System.Threading.SpinWait.SpinUntil(() => TokenReceived != null, 2000);
                }
                EventHandler<TokenReceivedEventArgs> handler = TokenReceived;
                if (handler != null)
                {
                    Engine.frameHooks.Remove(deliver);
                    try
                    {
                        handler(null, new TokenReceivedEventArgs { Token = "fcm-" + SystemInfo.deviceUniqueIdentifier });
                    }
                    catch (Exception e)
                    {
                        Engine.LogException(e);
                    }
                }
            };
            Engine.frameHooks.Add(deliver);
        }

        public static Task SubscribeAsync(string topic)
        {
            lock (topics)
            {
                topics.Add("+" + topic);
            }
            return Task.CompletedTask;
        }

        public static Task UnsubscribeAsync(string topic)
        {
            lock (topics)
            {
                topics.Add("-" + topic);
            }
            return Task.CompletedTask;
        }
    }
}
