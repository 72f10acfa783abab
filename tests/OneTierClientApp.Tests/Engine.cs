using System;
using System.IO;
using System.Threading;

namespace OneTierClientApp.Tests
{
    /// <summary>
    /// The engine stand-in's log, and waiting for what the program does on its own threads.
    /// </summary>
    public static class Engine
    {
        public static string NewLog()
        {
            string log = Path.Combine(Path.GetTempPath(), "callavia-engine-" + Guid.NewGuid().ToString("N") + ".log");
            File.WriteAllText(log, "");
            Environment.SetEnvironmentVariable("DSSCONTROLLER_LOG", log);
            return log;
        }

        public static T WaitFor<T>(string what, Func<T> probe)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(30);
            for (T value; ; Thread.Sleep(50))
            {
                value = probe();
                if (!Equals(value, default(T))) return value;
                if (DateTime.UtcNow > end) throw new TimeoutException("timed out waiting for " + what);
            }
        }
    }
}
