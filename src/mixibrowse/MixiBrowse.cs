/*
 * Program entry point and global access for the browser. Main allows only one running instance: a
 * named mutex decides whether this process loads its settings and shows Form1, or brings the
 * earlier instance's window to the front and exits. The loaded Settings object is shared through a
 * static property and written back to disk after the main form closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Mixi.Http;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace mixibrowse
{
    public class MixiBrowse
    {
        private static Form1 form;
        internal static Form1 Form
        {
            get
            {
                return form;
            }
            set
            {
                form = value;
            }
        }

        /// <summary>
        /// Assigned only in Main; the public property has no setter, so all other code shares this
        /// one instance.
        /// </summary>
        private static Settings settings;
        public static Settings Settings
        {
            get
            {
                return settings;
            }
        }

        private static System.Threading.Mutex mutex = null;

        public static readonly string StartupPath = Application.StartupPath;


        public static Version Version
        {
            get
            {
                return Assembly.GetAssembly(typeof(MixiBrowse)).GetName().Version;
            }
        }

        public static string VersionText
        {
            get
            {
                return String.Format("{0}.{1}.{2}", Version.Major, Version.Minor, Version.Build);
            }
        }

        /// <summary>
        /// メイン処理
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                bool ret;
                // initiallyOwned is true, so ret is true only when this process created the mutex
                // and owns it; any later launch under the same product name gets false.
                mutex = new System.Threading.Mutex(true, Application.ProductName, out ret);
                if (ret == true)
                {
                    if (File.Exists(Settings.FilePath))
                    {
                        settings = Settings.Deserialise(Settings.FilePath);
                    }
                    else
                    {
                        settings = new Settings();
                    }
                }
                else
                {
                    // Cleared so the release after Application.Run is skipped, because releasing a
                    // mutex this thread does not own would throw.
                    mutex = null;
                    /* プロセスを取得する */
                    System.Diagnostics.Process prevProc = GetPrevProcess();
                    if (prevProc != null)
                    {
                        SetForegroundWindow(prevProc.MainWindowHandle);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any startup failure, including a settings file that cannot be read, ends the
                // program here before the form opens.
                MessageBox.Show(ex.ToString(), "起動エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            form = new Form1(settings);
            Application.Run(form);
            if (mutex != null)
                mutex.ReleaseMutex();

            // Settings are saved only after Application.Run returns normally, so changes made
            // during the session are written at exit.
            settings.Serialise(Settings.FilePath);
        }

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);

        private static System.Diagnostics.Process GetPrevProcess()
        {
            System.Diagnostics.Process curProcess =
                System.Diagnostics.Process.GetCurrentProcess();
            System.Diagnostics.Process[] allProcesses =
                System.Diagnostics.Process.GetProcessesByName(curProcess.ProcessName);
            foreach (System.Diagnostics.Process checkProcess in allProcesses)
            {
                // Returns the first process with the same name that is not this one, or null if
                // there is none.
                if (curProcess.Id != checkProcess.Id)
                {
                    return checkProcess;
                }
            }
            return null;
        }
    }


}
