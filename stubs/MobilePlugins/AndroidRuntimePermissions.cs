// Stand-in for the runtime permission plug-in (a device feature): each permission has a state the
// host can set (Denied until then); a request is recorded and answered with that state.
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
    internal static List<string> requested = new List<string>();

    public static Permission CheckPermission(string permission)
    {
        return states.TryGetValue(permission, out Permission p) ? p : Permission.Denied;
    }

    public static Permission RequestPermission(string permission)
    {
        requested.Add(permission);
        return CheckPermission(permission);
    }
}
