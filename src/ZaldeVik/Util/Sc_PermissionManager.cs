/*
 * Maps the permission enum to Android permission names and shows a one-time notice of the
 * permissions that settings mark as required or optional. PermissionNotice turns the settings
 * flags into two bitmasks and adds one image per set bit to each list. It pauses the game while
 * the notice is shown. Confirming restores time, stores a PlayerPrefs flag and jumps to the home
 * scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZaldeVik.Util
{
    internal static class AndroidPermissionString
    {
        public readonly static string Camera = "android.permission.CAMERA";
        public readonly static string StorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";
        public readonly static string StorageRead = "android.permission.READ_EXTERNAL_STORAGE";
        public readonly static string Mic = "android.permission.RECORD_AUDIO";
    }

    class PermissionManager : MonoBehaviour {
        /// <summary>
        /// Fires the request without reading its outcome; any value without a case here, such as
        /// Notification, does nothing.
        /// </summary>
        public static void RequestPermissionAndroid(SSPermissionDefine permission) {
            switch(permission) {
                case (SSPermissionDefine.Camera) :
                    AndroidRuntimePermissions.RequestPermission(AndroidPermissionString.Camera);
                    break;
                case (SSPermissionDefine.StorageWrite) :
                    AndroidRuntimePermissions.RequestPermission(AndroidPermissionString.StorageWrite);
                    break;
                case (SSPermissionDefine.StorageRead) :
                    AndroidRuntimePermissions.RequestPermission(AndroidPermissionString.StorageRead);
                    break;
                case (SSPermissionDefine.Mic) :
                    AndroidRuntimePermissions.RequestPermission(AndroidPermissionString.Mic);
                    break;
                default :
                    break;
            }
        }

        public static void RequestPermissionIOS(SSPermissionDefine permission) {}
    }

public class PermissionNotice : MonoBehaviour
{

    /// <summary>
    /// Bit i of each mask matches index i of lstPermissionImage.
    /// </summary>
    int nRequire;
    int nOptional;
    int nPermissionCount = 0;

    GameObject sourceObj;
    List<string> lstPermissionImage;

    public RectTransform contents;
    public RectTransform requiredList;
    public RectTransform optionalList;
    public GameObject noticeImage;
    public UnityEngine.UI.Text noticeText;
    public UnityEngine.UI.Button button;

    void Awake()
    {
        CanvasScaler canvas = this.GetComponent<CanvasScaler>();

        // Landscape screens scale by height (1); portrait screens lean toward width (0.38).
        if (Screen.width > Screen.height)
        {
            canvas.matchWidthOrHeight = 1;
        }
        else
        {
            canvas.matchWidthOrHeight = 0.38f;
        }

        button.onClick.AddListener(OnClickConfirm);

        List<bool> lstRequire = new List<bool>() {
            SettingInspector.Instance.RequireInternet,
            SettingInspector.Instance.RequireNetworkState,
            SettingInspector.Instance.RequireCamera,
            SettingInspector.Instance.RequireRecord,
            SettingInspector.Instance.RequireWriteExternal
        };

        List<bool> lstOptional = new List<bool>() {
            SettingInspector.Instance.OptionalInternet,
            SettingInspector.Instance.OptionalNetworkState,
            SettingInspector.Instance.OptionalCamera,
            SettingInspector.Instance.OptionalRecord,
            SettingInspector.Instance.OptionalWriteExternal
        };

        for(int i=0; i<lstRequire.Count; i++) {
            // Example: RequireInternet and RequireCamera set give 1 + 4 = 5.
            nRequire += (lstRequire[i] == true) ? (1 << i) : 0;
        }

        for(int i=0; i<lstOptional.Count; i++) {
            nOptional += (lstOptional[i] == true) ? (1 << i) : 0;
        }

        // With no permission flagged, the notice removes itself before pausing the game or
        // building any image.
        if(nRequire+nOptional == 0) {
            Destroy(this.gameObject);
            return;
        }

        lstPermissionImage = new List<string>() {
			"sspermission_internet",
			"sspermission_network_state",
			"sspermission_camera",
            "sspermission_record",
            "sspermission_write_external"
        };

        // Time stays frozen until OnClickConfirm sets the scale back to 1.
        Time.timeScale = 0.0f; // pause game
        SettingPermission(requiredList, nRequire);
        nPermissionCount = 0;
        SettingPermission(optionalList, nOptional); // all image set done

        noticeImage.SetActive(true);
        noticeText.gameObject.SetActive(false);

        EventSystem es = GameObject.Find("PermissionEventSystem").GetComponent<EventSystem>();
        // About half a centimetre in pixels: at 320 dpi, 0.5 * 320 / 2.54 is about 63 and
        // truncates to 62.
        es.pixelDragThreshold = (int)(0.5f * Screen.dpi / 2.54f);
    }

    void SettingPermission(RectTransform root, int mask)
    {
        int nReachYPos = 30;

        for (int i = 0; i < lstPermissionImage.Count; i++) {
            // Shift binds tighter than &, so this tests bit i. With mask 5, indexes 0 and 2 pass
            // and index 1 is skipped.
            if((mask >> i & 1) != 1) {
                continue;
            }

            GameObject tempObj = new GameObject();
            tempObj.transform.parent = root;

            UnityEngine.UI.Image img = tempObj.AddComponent<UnityEngine.UI.Image>();
            img.sprite = ResourceLoader.Load<Sprite>("Permission\\Images\\" + lstPermissionImage[i], null);
            img.SetNativeSize();

            // Reparenting keeps world scale, so the local scale is reset to keep each image at its
            // native size.
            img.transform.localScale = Vector3.one;
            nPermissionCount++;

            // Each image adds 221 height units to a base of 30, so two images give 472.
            nReachYPos += 221;
        }

        root.sizeDelta = new Vector2(root.sizeDelta.x, nReachYPos);
        // The content grows by each list's height, so the required and optional lists stack in the
        // scroll area.
        contents.sizeDelta = new Vector2(contents.sizeDelta.x, contents.sizeDelta.y + nReachYPos);
    }

    public void OnClickConfirm()
    {
        Time.timeScale = 1.0f; // return time scale
        // Save writes the flag to storage right away instead of waiting for the app to quit.
        PlayerPrefs.SetInt("PermissionNotice", 1);
        PlayerPrefs.Save();
        Destroy(this.gameObject);
        // Destroy takes effect at the end of the frame, so this call still runs.
        Sc_SceneManager.Instance.JumpToHomeScene();
    }
}

}
