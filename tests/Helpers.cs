using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using jaltelio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Pagaidu mape un Config.xml tajā, kā programma to lasa caur XML/CONFIG
    /// </summary>
    public class TempFolder : IDisposable
    {
        /// <summary>
        /// A new GUID in the folder name gives each test its own folder, so a leftover from an
        /// earlier run never collides.
        /// </summary>
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "jaltelio_tests_" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
            // XML.FileName is static, so tests share it; the assembly attribute above turns off
            // parallel runs so one test's config path is never swapped mid-test.
            XML.FileName = File("Config.xml");
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }

    /// <summary>
    /// Aizver modālos paziņojumu logus (MessageBox no MSG.ShowMsg, MSG.Dialog), kamēr tests gaida to beigas;
    /// Texts - aizvērto logu virsraksti
    /// </summary>
    public class MessageBoxCloser : IDisposable
    {
        /// <summary>
        /// A WinForms Timer ticks only while a message loop runs, which is the modal box's own loop
        /// while the test waits for it to end.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 100 };
        public readonly List<string> Texts = new List<string>();

        public MessageBoxCloser()
        {
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Modal);
                if (box == null) return;
                Texts.Add(box.Text);
                box.Close();
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
