/*
 * Delegate signatures for app methods taking nothing, a notification time with title and text, or
 * an update file path.
 */
using System;

namespace OneTierClientApp
{
    public delegate void DashboardMethodDelegate();
    public delegate void ShowNotifyIconDelegate(int iTime, String title, String desc);
    public delegate void SetFriendVariableUpdateFile(String path);
    public delegate void ExitFromMainDelegate();
    public delegate void ShowUpdateWindowDelegate();
    public delegate void RunCheckUpdateDelegate();
}
