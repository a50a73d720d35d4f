// Stand-in for the native popup plug-in (a device feature): an alert dialog is recorded and waits,
// open, until the host answers it (StandIn.Host.Answer); the answer runs the button's action.
using System;

namespace TheNextFlow.UnityPlugins
{
    public class MobileNativePopups
    {
        internal class Dialog
        {
            internal string title;
            internal string message;
            internal string accept;
            internal string cancel;
            internal Action acceptAction;
            internal Action cancelAction;
        }

        internal static Dialog open;

        public static void OpenAlertDialog(string title, string message, string accept, Action acceptAction)
        {
            open = new Dialog { title = title, message = message, accept = accept, acceptAction = acceptAction };
        }

        public static void OpenAlertDialog(string title, string message, string accept, string cancel, Action acceptAction, Action cancelAction)
        {
            open = new Dialog { title = title, message = message, accept = accept, cancel = cancel, acceptAction = acceptAction, cancelAction = cancelAction };
        }
    }
}
