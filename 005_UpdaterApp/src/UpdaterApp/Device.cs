namespace UpdaterApp {
    using System.Runtime.InteropServices;
    using System.IO;

    /// <summary>
    /// Supports Device related APIs
    /// </summary>
    public static class Device {
        #region Reset Parameters
        [DllImport("Coredll.dll")]
        private static extern void SetCleanRebootFlag();

        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int SetSystemPowerState(string psState, int StateFlags, int Options);

        /// <summary>
        /// Power reset flag: System shuts down to display screen and then returns to normal system.
        /// </summary>
        const int POWER_STATE_RESET = 0x800000;

        /// <summary>
        /// A warm reset keeps the object store. The cold reset sets the clean-reboot flag first, so
        /// the next boot starts from a clean object store.
        /// </summary>
        public static void WarmReset() {
            SetSystemPowerState(null, POWER_STATE_RESET, 0);
        }

        public static void ColdReset() {
            SetCleanRebootFlag();
            // A cold reboot is requested by state name instead of by a flag.
            SetSystemPowerState("ColdReboot", 0, 0);
        }
        #endregion

        #region Restart support

        /// <summary>
        /// Only the presence of this file matters. Its content is never read.
        /// </summary>
        private const string RestartFlagFile = "Restart.txt";

        public static bool IsRestartFlagOn(string path) {
            string file = Path.Combine(path, RestartFlagFile);
            return File.Exists(file);
        }

        public static void SetRestartFlag(string path) {
            string file = Path.Combine(path, RestartFlagFile);
            if (File.Exists(file)) {
                return;
            }
            // Creates an empty file. An existing file is left untouched.
            using (FileStream stream = new FileStream(file, FileMode.OpenOrCreate)) { }
        }

        public static void ClearRestartFlag(string path) {
            string file = Path.Combine(path, RestartFlagFile);
            // Clearing an absent flag is a no-op.
            if (File.Exists(file)) {
                File.Delete(file);
            }
        }
        #endregion
    }
}
