/*
 * Holds the user's window, proxy and tour options and stores them as XML next to the executable
 * through XmlSerializer.
 */
using System.Xml.Serialization;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace mixibrowse
{
    public class Settings
    {
        public static readonly string FilePath = Path.Combine(Application.StartupPath, "mixibrowse.xml");

        /// <summary>
        /// XmlSerializer writes and reads these public fields; a field missing from the file keeps
        /// the initializer value below, because deserialisation starts from the parameterless
        /// constructor.
        /// </summary>
        public bool IsMaximized = false;
        public Point WindowLocation = Point.Empty;
        public Size WindowSize = Size.Empty;
        public int SideBarWidth = -1;
        public bool showStatusBar = true;
        public bool showSideBar = true;
        public string StartUpUrl = "about:blank";

        public bool ProxyIE = true;
        public bool ProxyOriginal = false;
        public string ProxyServer = "";
        public int ProxyPort = 8080;

        public bool TourOnStartUp = true;
        public bool PeriodicTour = false;
        public int PeriodicTourSpan = 600;

        // set default
        public Settings()
        {
        }

        public void Serialise(string path)
        {
            XmlSerializer xs = new XmlSerializer(typeof(Settings));
            // StreamWriter creates or overwrites the file, so any earlier settings are replaced
            // completely.
            using (TextWriter tw = new StreamWriter(path))
            {
                xs.Serialize(tw, this);
            }
        }

        public static Settings Deserialise(string path)
        {
            XmlSerializer xs = new XmlSerializer(typeof(Settings));
            Settings settings;
            using (TextReader tr = new StreamReader(path))
            {
                // Throws on malformed XML, which Main reports as a startup error.
                settings = (Settings)xs.Deserialize(tr);
            }
            return settings;
        }
    }
}
