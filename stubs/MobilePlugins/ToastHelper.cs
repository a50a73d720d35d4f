// Stand-in for the toast plug-in (a device feature): a toast is recorded, not shown.
using System.Collections.Generic;

namespace ToastPlugin
{
    public class ToastHelper
    {
        internal static List<string> shown = new List<string>();

        public static void ShowToast(string text, bool isLong) { shown.Add(text); }
    }
}
