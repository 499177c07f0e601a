using System;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace jaltelio
{
    /// <summary>
    /// Static log and dialog helper. By default messages are written to the log file and no window
    /// is shown.
    /// </summary>
    public class MSG
    {
        public static string ExeFilePath = Path.GetDirectoryName(Application.ExecutablePath) + "\\";
        /// <summary>
        /// Computed once when the type is first used, so a process that runs past midnight keeps
        /// writing to the first day's file.
        /// </summary>
        private static string curr_date = System.DateTime.Today.ToShortDateString().Replace('/', '.'); // '/' datumā būtu mapju atdalītājs
        /// <summary>
        /// The log file sits next to the executable. If that folder can't be written, every
        /// WriteMsg fails silently.
        /// </summary>
        public static string LogFileName = ExeFilePath + "AutoUpdate_" + curr_date + "log";
        
        public static bool Show = false;
        public static bool Write = true;

        /// <summary>
        /// Tiek parādīts informācijas logs un ierakstīts žurnāla failā
        /// </summary>
        /// <param name="title">Informācijas loga virsraksts</param>
        /// <param name="msg">Informācijas loga saturs</param>
        /// <param name="from">Kas sagenerēja info (klase, funkcija)</param>
        public static void Message(string title, string msg, string from)
        {
            // Write and Show act independently. With both false, Message does nothing.
            if (Write) WriteMsg(title, msg, from); // ieraksta rezultātus žurnālā
            if (Show) ShowMsg(title, msg, from); // parāda informaciju no informācijas loga
        }


        /// <summary>
        /// Tiek ierakstīti dati par exception žurnālā
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void Exception(Exception ex)
        {
            // Always written to the log, ignoring the Write flag, and never shown. ex must have
            // been thrown, because StackTrace is null for an exception that was only constructed
            // and Trim would then throw. Uptime is now minus process start, e.g.
            // "00:05:12.3400000".
            string exm = string.Format("AppUpTime: {0}; Message: {1}; Exception class: {2};\nStackTrace: {3};", (DateTime.Now - System.Diagnostics.Process.GetCurrentProcess().StartTime).ToString(), GetExceptionStack(ex), ex.GetType().ToString(), ex.StackTrace.Trim());
            WriteMsg("Exception: " + exm);
        }

        /// <summary>
        /// Tiek parādīta informācija par exception
        /// </summary>
        /// <param name="ex">Exception</param>
        public static void ShowException(Exception ex)
        {
            string exm = string.Format("Message: {0};\nException class: {1};\nStackTrace: {2};", GetExceptionStack(ex), ex.GetType().ToString(), ex.StackTrace.Trim());
            MessageBox.Show(exm, "Exception");
        }

        /// <summary>
        /// Joins the message of ex and of each nested InnerException, outermost first, one per
        /// line.
        /// </summary>
        private static string GetExceptionStack(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(e.Message);
            while (e.InnerException != null)
            {
                e = e.InnerException;
                sb.Append(Environment.NewLine);
                sb.Append(e.Message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parāda responsive info logu
        /// </summary>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <param name="from"></param>
        public static void ShowMsg(string title, string msg, string from)
        {
            MessageBox.Show(msg + "\n\n[ " + from + " ]", title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Parāda responsive info logu
        /// </summary>
        /// <param name="msg"></param>
        public static void ShowMsg(string msg)
        {
            MessageBox.Show(msg, "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Ieraksta žurnālfailā žurnāla ziņu ar tekošo laiku
        /// </summary>
        /// <param name="msg"></param>
        public static void WriteMsg(string msg)
        {
            // The file is opened in append mode and closed on every call. Any failure, such as a
            // locked file or no write rights, is swallowed so logging never throws.
            try
            {
                FileStream fs = new FileStream(LogFileName, FileMode.Append, FileAccess.Write);
                StreamWriter s = new StreamWriter(fs);
                DateTime now = DateTime.Now;
                // Milliseconds are not zero-padded: 7 ms prints ".7" and 70 ms prints ".70", so
                // entries don't sort as text.
                string dt = now.ToShortDateString() + " " + now.ToLongTimeString() + "." + now.Millisecond.ToString();

                s.WriteLine(dt + " | " + msg); // ierakstam labāku virsrakstu
                s.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ieraksta žurnālfailā žurnāla ziņu ar tekošo laiku
        /// </summary>
        /// <param name="title">Informācijas loga virsraksts</param>
        /// <param name="msg">Informācijas loga saturs</param>
        /// <param name="from">Kas sagenerēja info (klase, funkcija)</param>
        public static void WriteMsg(string title, string msg, string from)
        {
            try
            {
                FileStream fs = new FileStream(LogFileName, FileMode.Append, FileAccess.Write);
                StreamWriter s = new StreamWriter(fs);
                DateTime now = DateTime.Now;
                // This overload writes no milliseconds, unlike WriteMsg(string).
                string dt = now.ToShortDateString() + " " + now.ToLongTimeString();

                s.WriteLine(dt + " | " + from + " | " + title + " | " + msg); // ierakstam labāku virsrakstu
                s.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Inform user with message
        /// </summary>
        /// <param name="title">Message box title</param>
        /// <param name="msg">Tetx</param>
        public static void Info(string title, string msg)
        {
            MessageBox.Show(msg, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Ask the user for confirmation 
        /// </summary>
        /// <param name="title">Yes - return true else return false</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static bool Dialog(string title, string msg)
        {
            // Any result other than Yes, including closing the box, returns false.
            DialogResult dr = MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dr == DialogResult.Yes)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Ask the user with MessageBoxButton: YesNo, YesNoCancel ...
        /// </summary>
        /// <param name="title"></param>
        /// <param name="msg"></param>
        /// <param name="mbb">Message box button type YesNoCancel</param>
        /// <returns>DialogResult</returns>
        public static DialogResult Dialog(string title, string msg, MessageBoxButtons mbb)
        {
            return MessageBox.Show(msg, title, mbb, MessageBoxIcon.Question);
        }
    }
}
