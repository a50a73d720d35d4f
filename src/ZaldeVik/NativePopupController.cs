/*
 * Shows native alert dialogs, toasts and a permission notice. ShowPopupCustom takes ready texts
 * and ShowPopupNormal takes I2 localization keys; both fill a PopupDesc and hand it to ShowPopup,
 * which opens a two-button or a one-button native dialog. ShowPermissionNotice branches on the
 * native country code: outside KR it jumps to the home scene, and in KR it instantiates a
 * permission canvas prefab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZaldeVik.Util;

namespace ZaldeVik
{
    public class NativePopupController : MonoBehaviour
    {
        static IEnumerator cor;

        /// <summary>
        /// (CH) 연결 취소될 시, 재시도여부 Alert Popup
        /// </summary>
        /// <param name="desc"></param>
        static void ShowPopup(PopupDesc desc)
        {
            desc.msg = desc.msg.Replace("\n", "%n");
            // After this line okAction is never null, so the test below depends only on
            // cancelAction. A popup with no cancel callback therefore gets the one-button dialog,
            // even when a cancel label was set.
            desc.okAction += () => Debug.Log("OK");

            if (desc.okAction != null && desc.cancelAction != null)
            {
                TheNextFlow.UnityPlugins.MobileNativePopups.OpenAlertDialog(desc.title, desc.msg, desc.btnOk, desc.btnCancel, desc.okAction, desc.cancelAction);
            }
            else
            {
                TheNextFlow.UnityPlugins.MobileNativePopups.OpenAlertDialog(desc.title, desc.msg, desc.btnOk, desc.okAction);
            }

        }

        //커스텀 텍스트 팝업
        public static void ShowPopupCustom(string title, string msg, string okText = null, string cancleText = null, System.Action ok = null, System.Action cancel = null)
        {
            // A null title or message becomes an empty string, and null button texts fall back to
            // the localized alert_button_ok and alert_button_cancel entries.
            PopupDesc desc = new PopupDesc();
            desc.title = title == null ? string.Empty : title;
            desc.msg = msg == null ? string.Empty : msg;
            desc.btnOk = okText != null ? okText : I2.Loc.LocalizationManager.GetTranslation("alert_button_ok");
            desc.btnCancel = cancleText != null ? cancleText : I2.Loc.LocalizationManager.GetTranslation("alert_button_cancel");

            Debug.Log(I2.Loc.LocalizationManager.GetTranslation("alert_button_cancel"));
            Debug.Log("캔슬 : " + desc.btnCancel);
            desc.okAction = ok;
            desc.cancelAction = cancel;
            ShowPopup(desc);
        }
        //콜백 로직 없는 로컬라이즈 팝업
        public static void ShowPopupNormal(string titleKey, string msgKey, System.Action ok = null, System.Action cancel = null)
        {
            // An empty key gives an empty text without a lookup. The OK button is always shown, so
            // its label is always looked up; the cancel label only when a cancel callback is given.
            ShowPopup(new PopupDesc()
            {
                title = titleKey == string.Empty ? string.Empty : I2.Loc.LocalizationManager.GetTranslation(titleKey),
                msg = msgKey == string.Empty ? string.Empty : I2.Loc.LocalizationManager.GetTranslation(msgKey),
                btnOk = I2.Loc.LocalizationManager.GetTranslation("alert_button_ok"),
                btnCancel =cancel == null ? string.Empty : I2.Loc.LocalizationManager.GetTranslation("alert_button_cancel"),
                okAction = ok,
                cancelAction = cancel,
            });
        }

        static GameObject toast = null;
        public static void ShowToast(string msg, bool isLong = false)
        {
            ToastPlugin.ToastHelper.ShowToast(msg, isLong);
        }

        public static void ShowPermissionNotice()
        {
            string country = NativeManager.GetCountryCodeFromNative();

            // Exact, case-sensitive match: any code other than KR, including null or empty, skips
            // the notice and goes home.
            if (!string.Equals(country,"KR"))
            {
                Sc_SceneManager.Instance.JumpToHomeScene();
            }
            else
            {
                // ResourceLoader splits only on '/', so this backslash path counts as a bare file
                // name. It first tries the whole string under res- plus the device language code,
                // and then the string itself.
                GameObject.Instantiate(ResourceLoader.Load<GameObject>("Permission\\Prefabs\\PermissionCanvas"));
            }
        }
    }
}
