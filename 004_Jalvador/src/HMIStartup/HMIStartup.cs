/*
 * Keeps a single client executable running. Every half second it installs any replacement files
 * found in an update folder beside itself, then attaches to the running client or starts it, and
 * blocks until that client exits. The static constructor fixes the paths once, and Main shares
 * them. A named mutex makes a second instance skip the loop entirely. The loop ends when the
 * client returns a nonzero exit code, when the client file is missing or cannot be started, or
 * when left Ctrl and left Shift are held while no client is running.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Runtime.InteropServices;

using Jalvador.Common;
using Jalvador.HMI.Support;

namespace HMIStartup
{
    class HMIStartup
    {
        /// <summary>
        /// Pairs the file name looked for inside each update directory with the full path it is
        /// copied over when found.
        /// </summary>
        public class UpdateFilePair
        {
            public string m_CopyFilename;
            public string m_CopyPath;

            public UpdateFilePair(string z_CopyFilename, string z_CopyPath)
            {
                m_CopyFilename = z_CopyFilename;
                m_CopyPath = z_CopyPath;
            }
        }


        const string HMI_FIRMWARE_FILENAME = "HMIClientCE.exe";
        const string TGI_FILENAME = "JalvadorConfig.tgi";
        const string UNIPLAY_DIR_NAME       = "Uniplay";
        const string NEW_FIRMWARE_DIR_NAME = "NewFirmware";
        const string FLASH_ROOT_DIRECTORY = @"\ResidentFlash";

        /// <summary>
        /// Virtual-key codes passed to GetAsyncKeyState to test the left Shift and left Control
        /// keys.
        /// </summary>
        const int VK_LSHIFT = 0xA0;
        const int VK_LCONTROL = 0xA2;

        /// <summary>
        /// Folder that holds this executable; the static constructor sets it, and it is used for
        /// both the update folder and the client path.
        /// </summary>
        static string _baseDirectory = "";
        static readonly List<UpdateFilePair> _FilesToCheck = new List<UpdateFilePair>();

        /// <summary>
        /// Each directory is searched for every entry of _FilesToCheck on each pass of the loop.
        /// </summary>
        static List<string> _newFirmwareDirectories = new List<string>();

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern short GetAsyncKeyState(int nVirtKey);

        /// <summary>
        /// Formats and writes without a newline; any exception, including a bad format string, is
        /// swallowed so logging cannot end the loop.
        /// </summary>
        static void LogWriteLine(string format, params object[] arg0)
        {
            try
            {
                string line = String.Format(format, arg0);
                Console.Write(line);
            }
            catch
            {
            }
        }

        static void LogWriteLine(string message)
        {
            try
            {
                Console.Write(message);
            }
            catch
            {
            }
        }

        static HMIStartup()
        {
            // With both streams pointed at TextWriter.Null, everything LogWriteLine writes is
            // discarded.
            Console.SetOut(TextWriter.Null);
            Console.SetError(TextWriter.Null);

            // FilePath splits the assembly location at its last separator, so directory is the
            // folder holding this program; renaming the file part does not change it.
            FilePath fp = new FilePath(Assembly.GetExecutingAssembly().Location);
            fp.fileName = HMI_FIRMWARE_FILENAME;
            _baseDirectory = fp.directory;

            string newFirmwareDirectory = Path.Combine(_baseDirectory, NEW_FIRMWARE_DIR_NAME);
            _newFirmwareDirectories.Add(newFirmwareDirectory);
            _FilesToCheck.Add(new UpdateFilePair(HMI_FIRMWARE_FILENAME, Path.Combine(_baseDirectory, HMI_FIRMWARE_FILENAME)));
            _FilesToCheck.Add(new UpdateFilePair(TGI_FILENAME, Path.Combine(_baseDirectory, TGI_FILENAME)));
        }
        

        static void Main(string[] args)
        {
            bool exitLoop = false;
            // alreadyExists comes back true when another instance created the mutex first, so this
            // instance never enters the loop and only closes its handle.
            NamedMutex mutex = new NamedMutex("HMIStartupInstance", out exitLoop);

            while (!exitLoop)
            {
                // Pauses before each check and restart, so a client that fails immediately does
                // not make the loop spin.
                Thread.Sleep(500);

                // Look for a new firmware to install
                try
                {
                    string newFirmwareFile;
                    foreach (string d in _newFirmwareDirectories)
                    {
                        if (Directory.Exists(d))
                        {
                            foreach (UpdateFilePair pair in _FilesToCheck)
                            {
                                newFirmwareFile = Path.Combine(d, pair.m_CopyFilename);
                                if (File.Exists(newFirmwareFile))
                                {
                                    LogWriteLine("New firmware found:{0}. Updating", newFirmwareFile);
                                    // Overwrites the installed copy before deleting the update, so
                                    // a failed copy leaves the update in place to be retried on
                                    // the next pass; only IOException is handled here.
                                    File.Copy(newFirmwareFile, pair.m_CopyPath, true);
                                    LogWriteLine("Firmware updated");
                                    File.Delete(newFirmwareFile);
                                }
                            }
                        }
                    }
                }
                catch (IOException e)
                {
                    LogWriteLine("Error occurred while updating firmware");
                    LogWriteLine(e.Message);
                }

                uint exitCode = 0;
                NativeProcess process = null;
                try
                {
                    try
                    {
                        // Reuses an already running client when one is found, so the loop also
                        // supervises a client started elsewhere.
                        process = NativeProcess.AttachTo(HMI_FIRMWARE_FILENAME);
                        if (process == null)
                        {
                            // A negative result means the key's high bit is set, that is, the key
                            // is down right now; both keys must be held at the moment no client is
                            // running.
                            if (GetAsyncKeyState(VK_LCONTROL) < 0 && GetAsyncKeyState(VK_LSHIFT) < 0)
                            {
                                exitLoop = true;
                                MessageBox.Show("Terminated by user", "HMIStartup", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                            }
                            else
                            {
                                string clientPath = Path.Combine(_baseDirectory, HMI_FIRMWARE_FILENAME);
                                if (File.Exists(clientPath))
                                {
                                    process = NativeProcess.Start(clientPath, "");
                                }
                                // Null here covers both a missing executable and a failed
                                // CreateProcess.
                                if (process == null)
                                {
                                    LogWriteLine("Unable to start {0} because firmware is not present", clientPath);
                                    exitLoop = true;
                                    MessageBox.Show(String.Format("Unable to start {0} because firmware is not present", clientPath));
                                }
                            }
                        }

                        if (process != null)
                        {
                            // Blocks with no timeout until the client process ends.
                            process.WaitForExit();
                            if (process.GetExitCode(out exitCode))
                            {
                                LogWriteLine("Client exited with code {0}", exitCode);
                            }
                            else
                            {
                                LogWriteLine("Client GetExitCode failed");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged and not rethrown; exitCode keeps the value it had, 0 unless the
                        // exit code was already read, so the loop continues.
                        LogWriteLine(String.Format("{0} at {1}", ex.Message, ex.StackTrace));
                    }
                }
                finally
                {
                    if (process != null)
                    {
                        process.Dispose();
                    }
                }

                // Zero means a normal exit, and the client is restarted after the next pause; any
                // other value stops the loop, including UInt32.MaxValue from GetExitCode on a zero
                // handle.
                if (exitCode != 0)
                {
                    LogWriteLine(string.Format("Shutdown due client exit code {0}", exitCode));
                    exitLoop = true;
                }
            }

            // Released only after the loop ends, so the mutex name stays taken for as long as the
            // client is supervised.
            mutex.Close();
        }
    }
}
