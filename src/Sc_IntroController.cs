public enum AndroidPlatform
{
    Google,
    Amazon
}

public enum DeviceType
{
    Phone,
    Tablet,
    Unknown
}
