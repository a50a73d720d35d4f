/*
 * Singleton component that sets app-wide runtime settings and exposes a platform backend through
 * IApplication for the data path, permission checks, local pushes and test mode. A load-time hook
 * touches the instance so it exists at startup; Start then fixes the frame rate and keeps the
 * screen awake.
 */
using UnityEngine;

namespace ZaldeVik.Util {
    public class SSApplication : SingletonInterface<SSApplication> {
        const int nFrameRate = 60;

        public interface IApplication {
            string GetDataPath();

            void PermissionCheck(SSPermissionDefine permissionDefine, System.Action<bool> result);
            bool IsPermission(SSPermissionDefine permissionDefine);
            void AddLocalPush(int id, string date, string msg);
            bool IsTestMode();
        }

        public IApplication application;

        protected SSApplication() {
            this.application = SingletonInterface<AndroidApplication>.Instance;
        }

        [RuntimeInitializeOnLoadMethod]
        public static void InitApplication () {
            Debug.Log(SSApplication.Instance.name + " init.");
        }

        void Start () {
            Application.targetFrameRate = nFrameRate;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }
    }

    /// <summary>
    /// Each value is a separate bit, so permissions can be OR-ed, e.g. Camera | Mic is 3.
    /// </summary>
    public enum SSPermissionDefine {
        Camera = 1,
        Mic = 2,
        StorageWrite = 4,
        StorageRead = 8,
        Notification = 16,
        DeviceConnect = 32,
        Network = 64
    }
}
