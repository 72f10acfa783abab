using System.Runtime.InteropServices;

/// <summary>
/// Process-wide helpers shared by the windows and the interop classes.
/// </summary>
internal static unsafe class ProcessHelpers
{
    [DllImport("libc", EntryPoint = "free")]
    private static extern void free(void* ptr);

    /// <summary>
    /// Frees memory that native code allocated.
    /// </summary>
    public static void _free(void* ptr)
    {
        free(ptr);
    }

    /// <summary>
    /// Started on each main-frame load; the window that is active then keeps its activation, so
    /// there is nothing more to do here.
    /// </summary>
    public static void ThreadDetectActiveWindow()
    {
    }

    public static void Sleep(int milliseconds)
    {
        System.Threading.Thread.Sleep(milliseconds);
    }
}
