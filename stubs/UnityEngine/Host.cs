// The host-side API of the engine stand-in (not Unity's): what Unity itself and the player do.
// Reset the engine for a new run, set the phone's settings, run the [RuntimeInitializeOnLoadMethod]
// methods, load a scene (the host builds its objects on SceneManager.sceneLoaded), run frames,
// touch the screen, click a button, press a key, change focus, and read what the app asked of the
// phone (log, opened URLs, launched apps, quit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    public static class Host
    {
        /// <summary>
        /// Starts a new run, as a new process would: every object goes, the static state of the
        /// scripts and the stand-ins starts again. A new install also gets a new data folder (the
        /// one the stand-in made for the run before is removed); else
        /// the data folder and the saved PlayerPrefs stay.
        /// </summary>
        public static void Reset(bool newInstall = true)
        {
            string dataPath = newInstall ? null : Device.dataPath;
            if (newInstall && Device.dataPath != null && Device.dataPath != Device.Get("STANDIN_DATA", null))
            {
                Directory.Delete(Device.dataPath, true);
            }
            if (!newInstall && Device.dataPath != null)
            {
                PlayerPrefs.Save();
            }
            foreach (GameObject go in Engine.objects.ToArray())
            {
                go.destroyed = true;
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
            }
            if (statics == null)
            {
                statics = new List<KeyValuePair<FieldInfo, object>>();
                foreach (Type t in StaticTypes(new List<Assembly> { typeof(Engine).Assembly, Scripts }))
                {
                    try
                    {
                        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    }
                    catch (TypeInitializationException)
                    {
                    }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsLiteral && !f.IsInitOnly)
                        {
                            statics.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
                        }
                    }
                }
            }
            foreach (KeyValuePair<FieldInfo, object> s in statics)
            {
                s.Key.SetValue(null, Fresh(s.Value));
            }
            Engine.random = new System.Random(1);
            Device.dataPath = dataPath;
        }

        /// <summary>Every static field of the scripts and the stand-ins with its value at start.</summary>
        private static List<KeyValuePair<FieldInfo, object>> statics;

        /// <summary>A start value again: a new empty collection in place of a collection, no engine object.</summary>
        private static object Fresh(object start)
        {
            if (start is UnityEngine.Object)
            {
                return null;
            }
            if (start is System.Collections.ICollection && start.GetType().GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(start.GetType());
            }
            return start;
        }

        /// <summary>The project's scripts, loaded by name as Unity loads the game's assembly.</summary>
        private static Assembly Scripts { get { return Assembly.Load("Scripts"); } }

        private static List<Type> StaticTypes(List<Assembly> assemblies)
        {
            List<Type> list = new List<Type>();
            foreach (Assembly a in assemblies)
            {
                foreach (Type t in a.GetTypes())
                {
                    if (!t.ContainsGenericParameters && t != typeof(Host))
                    {
                        list.Add(t);
                    }
                    for (Type b = t.BaseType; b != null; b = b.BaseType)
                    {
                        if (b.IsConstructedGenericType && !b.ContainsGenericParameters && assemblies.Contains(b.Assembly) && !list.Contains(b))
                        {
                            list.Add(b);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>A phone setting (STANDIN_LANGUAGE, STANDIN_COUNTRY, STANDIN_SCREEN, ...); null removes it.</summary>
        public static void Setting(string name, string value)
        {
            lock (Device.values)
            {
                if (value == null)
                {
                    Device.values.Remove(name);
                }
                else
                {
                    Device.values[name] = value;
                }
            }
        }

        /// <summary>Calls every [RuntimeInitializeOnLoadMethod] of the scripts, as Unity does at start.</summary>
        public static void RunStartupMethods()
        {
            foreach (Type t in Scripts.GetTypes())
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                    {
                        m.Invoke(null, null);
                    }
                }
            }
        }

        public static void LoadScene(string name) { Engine.LoadSceneNow(name); }

        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame();
            }
        }

        /// <summary>Runs frames for this many seconds of frame time.</summary>
        public static void Seconds(float seconds) { Frame((int)Math.Ceiling(seconds / Engine.step - 1e-3)); }

        /// <summary>Runs frames until the condition holds; false when it never did within maxSeconds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 120f)
        {
            int frames = (int)(maxSeconds / Engine.step);
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Engine.RunFrame();
            }
            return condition();
        }

        /// <summary>The screen point of a world position, through the main camera.</summary>
        public static Vector2 ScreenPoint(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }

        /// <summary>Puts finger 0 down at a screen point and runs a frame (phase Began).</summary>
        public static void Down(Vector2 screen) { Touch(TouchPhase.Began, screen); }

        /// <summary>Moves finger 0 and runs a frame (phase Moved); frames without a move see it Stationary.</summary>
        public static void Move(Vector2 screen) { Touch(TouchPhase.Moved, screen); }

        public static void Up() { Touch(TouchPhase.Ended, Input.touch.position); }

        /// <summary>Lifts finger 0 at a screen point it moved to in the same frame (a flick).</summary>
        public static void Up(Vector2 screen) { Touch(TouchPhase.Ended, screen); }

        public static void Cancel() { Touch(TouchPhase.Canceled, Input.touch.position); }

        public static void Tap(Vector2 screen)
        {
            Down(screen);
            Up();
        }

        private static void Touch(TouchPhase phase, Vector2 screen)
        {
            Input.Queue(phase, screen);
            Engine.RunFrame();
        }

        /// <summary>Clicks a button: a uGUI Button's onClick, or NGUI's OnClick message. The button must be active.</summary>
        public static void Click(GameObject button)
        {
            if (!button || !button.activeInHierarchy)
            {
                throw new InvalidOperationException("Cannot click an inactive or missing button");
            }
            UnityEngine.UI.Button ui = button.GetComponent<UnityEngine.UI.Button>();
            if (ui != null)
            {
                if (ui.enabled)
                {
                    ui.onClick.Invoke();
                }
            }
            else
            {
                button.SendMessage("OnClick");
            }
            Engine.RunFrame();
        }

        /// <summary>Presses a key (the Android back button is Escape) for the next frame and runs it.</summary>
        public static void Key(KeyCode key)
        {
            Input.nextKeys.Add(key);
            Engine.RunFrame();
        }

        /// <summary>The app gains or loses focus: OnApplicationFocus goes to every script.</summary>
        public static void Focus(bool focus)
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is MonoBehaviour && !c.destroyed)
                    {
                        Engine.Call(c, "OnApplicationFocus", focus);
                    }
                }
            }
        }

        /// <summary>The open native dialog as {title, message, accept, cancel}; null when none is open.</summary>
        public static string[] Dialog
        {
            get
            {
                TheNextFlow.UnityPlugins.MobileNativePopups.Dialog d = TheNextFlow.UnityPlugins.MobileNativePopups.open;
                return d == null ? null : new[] { d.title, d.message, d.accept, d.cancel };
            }
        }

        /// <summary>Answers the open native dialog with its accept (ok) or cancel button, then runs a frame.</summary>
        public static void Answer(bool ok)
        {
            TheNextFlow.UnityPlugins.MobileNativePopups.Dialog d = TheNextFlow.UnityPlugins.MobileNativePopups.open;
            if (d == null)
            {
                throw new InvalidOperationException("No native dialog is open");
            }
            TheNextFlow.UnityPlugins.MobileNativePopups.open = null;
            (ok ? d.acceptAction : d.cancelAction)?.Invoke();
            Engine.RunFrame();
        }

        public static List<string> Toasts { get { return new List<string>(ToastPlugin.ToastHelper.shown); } }

        public static List<Assets.SimpleAndroidNotifications.NotificationParams> Notifications
        {
            get { return new List<Assets.SimpleAndroidNotifications.NotificationParams>(Assets.SimpleAndroidNotifications.NotificationManager.scheduled); }
        }

        /// <summary>Sets a runtime permission's state and whether the user grants it when the app asks.</summary>
        public static void Permission(string permission, AndroidRuntimePermissions.Permission state, bool grantWhenAsked = false)
        {
            AndroidRuntimePermissions.states[permission] = state;
            AndroidRuntimePermissions.grantWhenAsked.Remove(permission);
            if (grantWhenAsked)
            {
                AndroidRuntimePermissions.grantWhenAsked.Add(permission);
            }
        }

        public static List<string> PermissionRequests { get { return new List<string>(AndroidRuntimePermissions.requested); } }

        /// <summary>Push topic requests of this run: "+topic" subscribed, "-topic" unsubscribed.</summary>
        public static List<string> Topics { get { lock (Firebase.Messaging.FirebaseMessaging.topics) { return new List<string>(Firebase.Messaging.FirebaseMessaging.topics); } } }

        public static Action<LogType, string> LogListener { set { Debug.listener = value; } }

        public static List<string> Log { get { lock (Debug.entries) { return new List<string>(Debug.entries); } } }

        public static List<string> OpenedUrls { get { lock (Application.openedUrls) { return new List<string>(Application.openedUrls); } } }

        public static List<string> LaunchedApps { get { lock (AndroidJavaObject.launched) { return new List<string>(AndroidJavaObject.launched); } } }

        public static bool Quit { get { return Application.quit; } }

        public static string ActiveScene { get { return Engine.activeScene.name; } }
    }
}
