/*
 * Groups a popup's title, message, three button labels and the action each button runs.
 */
namespace ZaldeVik.Util {
    struct PopupDesc {
        public string title;
        public string msg;
        public string btnOk;
        public string btnCancel;
        public string btnNeutral;
        public System.Action okAction;
        public System.Action cancelAction;
        public System.Action neutralAction;
    }
}
