/*
 * Lists the application modes, numbered upward from workstation mode at zero.
 */
namespace Workstation_Integration {
  public enum WinApplicationMode {
    WinAppWorkstationMode = 0,
    WinAppDesktopMode,
    WinAppLastMode
  };
}
