/// <summary>
/// The mode the native controller manager is created in: hosted by the Workstation, or the standalone
/// desktop program.
/// </summary>
public enum EnumControllerManagerMode
{
    Enum_CONTROLLER_MODE_WORKSTATION = 0,
    Enum_CONTROLLER_MODE_WS_DESKTOP = 1
}
