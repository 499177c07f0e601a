using System.IO;
using System.Windows.Forms;

namespace DgnValidatorAgent
{
    /// <summary>
    /// Klase, kas tiek definēta kā publiskas informācijas glabātuve un koplietošanai apakšiedaļās
    /// </summary>
    public class Info
    {
        public static bool DEVEL = true;
        /// <summary>
        /// Izpildāmās datnes atrašanas vieta
        /// </summary>
        public static string ExeFilePath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + "\\";
        /// <summary>
        /// Product version of the running assembly, sent together with the ID in update checks.
        /// </summary>
        public static string versija { get { return System.Windows.Forms.Application.ProductVersion; } }
        public static string ProgrammasNosaukums { get { return Application.ProductName; } }

        public static RegID regid;

        /// <summary>
        /// Creates one RegID on first use and reuses it, so the values it caches are not read
        /// again.
        /// </summary>
        public static string GetID()
        {
            if (regid == null) regid = new RegID();
            return regid.GetMyID;
        }
    }
}
