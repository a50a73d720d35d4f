// Stand-in for the runtime permission plug-in (a device feature): each permission has a state the
// host can set (Denied until then) and an answer the user gives when asked (deny unless the host
// says grant); a request is recorded, asks the user when not yet granted, and returns the state.
using System.Collections.Generic;

public static class AndroidRuntimePermissions
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2,
    }

    internal static Dictionary<string, Permission> states = new Dictionary<string, Permission>();
    internal static List<string> grantWhenAsked = new List<string>();
    internal static List<string> requested = new List<string>();

    public static Permission CheckPermission(string permission)
    {
        return states.TryGetValue(permission, out Permission p) ? p : Permission.Denied;
    }

    public static Permission RequestPermission(string permission)
    {
        requested.Add(permission);
        if (grantWhenAsked.Contains(permission))
        {
            states[permission] = Permission.Granted;
        }
        return CheckPermission(permission);
    }
}
