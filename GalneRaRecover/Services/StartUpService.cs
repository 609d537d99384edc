using GalneRa.Recover.Classes;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GalneRa.Recover.Services
{
    public class StartUpService : IDisposable
    {
        private static Mutex _mutex;

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("USER32.DLL", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Returns false and brings the "GalneRa Recover" window forward if the named mutex
        /// exists. When OpenExisting throws, true is returned only if this process created and
        /// owns the mutex. The static field keeps the mutex referenced for the process lifetime.
        /// </summary>
        public bool SingleInstance()
        {
            try
            {
                Mutex.OpenExisting("GalneRa Recover");
                SetForegroundWindow(FindWindow(null, "GalneRa Recover"));
                return false;
            }
            catch
            {
                StartUpService._mutex = new Mutex(true, "GalneRa Recover", out bool createdNew);
                return createdNew;
            }
        }

        public void Dispose()
        {

        }
    }
}
