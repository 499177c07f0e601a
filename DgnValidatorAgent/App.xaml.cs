/*
 * Starts the agent as a single instance. Every launch first starts a background update check,
 * writes itself under the current user's Run key and publishes a jump list, before the instance
 * check runs. A named mutex decides which launch is primary. A later launch forwards its first
 * command-line argument over a named pipe to the primary instance, shows an error for the reply
 * code and shuts down. The primary instance keeps the argument in argumentFilePath and loads the
 * tray icon, and OnExit releases the mutex and the icon.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.IO.Pipes;
using System.Windows.Shell;
using System.Reflection;

using Microsoft.Win32;

namespace DgnValidatorAgent
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The client connects by this name, so the serving side has to use the same one. Connect()
        /// without a timeout blocks until such a server exists.
        /// </summary>
        public readonly string npcName = "DgnValidatorAgentCommunicationPipe";

        public JumpList jumpList;

        public Hardcodet.Wpf.TaskbarNotification.TaskbarIcon taskbarIcon;
        public string argumentFilePath;

        CheckForUpdates cfu;
        Mutex mutex;

        /// <summary>
        /// Member names become the jump task command-line arguments through Enum.GetName, so
        /// renaming a member changes the argument string a relaunched process receives.
        /// </summary>
        public enum JumpTaskArguments
        {
            JumpTaskUploadDocument,
            JumpTaskOpenDocumentQueue,
            JumpTaskOpenConfiguration,
            JumpTaskExit
        };

        /// <summary>
        /// Replies arrive as text and are converted with Enum.Parse, so the names must match what
        /// the primary instance writes. A reply that is not a member name throws.
        /// </summary>
        public enum NpcCommunicationCodes
        {
            OK,
            InvalidEmailAddress,
            NoArgumentError
        };

        protected override void OnStartup(StartupEventArgs e)
        {
            #region {Autoupdater}
            // Check(true) only starts a timer, so startup is not held up by the network, and the
            // update prompt can appear later from a timer tick.
            cfu = new CheckForUpdates("DGN failu pārbaudes programma", "DgnValidatorAgent", "FENMENIA parbaudes programma.exe");
            cfu.Check(true);
            #endregion

            // This runs on every launch, including a secondary one that exits right after, and
            // rewrites the Run value with the current executable path.
            AddAutoStartupRegistryKey();

            jumpList = new JumpList();
            InitializeDefaultJumpTasks();

            // Every task points at the executing assembly, so clicking one starts a new process
            // that goes through the single-instance branch below.
            JumpList.SetJumpList(Application.Current, jumpList);

            bool createdNew;
            // With initiallyOwned true, the first process holds the mutex until OnExit disposes
            // it. createdNew is false when another process already created a mutex with that name.
            mutex = new Mutex(true, "SingleInstanceAppication", out createdNew);

            //If mutex is not created as a new object, 
            //then it is probably created already, 
            //which means application is already running
            if (!createdNew)
            {
                // Only the first argument is forwarded. With no arguments argumentFilePath stays
                // null, and WriteLine then sends an empty line.
                if (e.Args.Length > 0)
                {
                    argumentFilePath = e.Args[0];
                }

                NpcCommunicationCodes response = SendArgumentsToFirstAppInstance();
                
                // For OK no message is shown and the instance just shuts down.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    switch (response)
                    {
                        case NpcCommunicationCodes.InvalidEmailAddress:
                            Xceed.Wpf.Toolkit.MessageBox.Show("Nederīga e-pasta adrese! Lūdzu pārbaudiet konfigurāciju!",
                                "Kļūda", MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                        case NpcCommunicationCodes.NoArgumentError:
                            Xceed.Wpf.Toolkit.MessageBox.Show("Netika padots arguments uz primāro DGN Validator Agent instanci!",
                                "Kļūda", MessageBoxButton.OK, MessageBoxImage.Hand);
                            break;
                    }
                    Application.Current.Shutdown();
                });
                // Returning before base.OnStartup keeps the secondary instance from running the
                // rest of startup, including loading the tray icon.
                return;
            }
            base.OnStartup(e);

            if (e.Args.Length > 0)
            {
                argumentFilePath = e.Args[0];
            }

            // The icon is a resource keyed SystemTrayIcon, and FindResource throws if that key is
            // missing.
            taskbarIcon = (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon)FindResource("SystemTrayIcon");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Closing the handle frees the name, so a later launch gets createdNew true and
            // becomes primary.
            mutex.Dispose();
            // taskbarIcon is null in a secondary instance, because it shuts down before the icon
            // is assigned.
            if (taskbarIcon != null)
                taskbarIcon.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Sends argumentFilePath as one line, then blocks reading one reply line and parses it
        /// into a code. If the pipe closes without a reply, ReadLine returns null and Enum.Parse
        /// throws.
        /// </summary>
        private NpcCommunicationCodes SendArgumentsToFirstAppInstance()
        {
            NamedPipeClientStream clientStream = new NamedPipeClientStream(npcName);
            clientStream.Connect();

            StreamReader reader = new StreamReader(clientStream);
            StreamWriter writer = new StreamWriter(clientStream);

            writer.WriteLine(argumentFilePath);
            // Flush is required before reading, otherwise the line stays in the writer's buffer
            // and both sides wait on each other.
            writer.Flush();

            NpcCommunicationCodes response = (NpcCommunicationCodes)Enum.Parse(typeof(NpcCommunicationCodes), reader.ReadLine());

            clientStream.Close();
            return response;
        }

        /// <summary>
        /// Builds four tasks in one custom category, each launching this executable with an enum
        /// member name as its argument. They appear in the order they are added.
        /// </summary>
        private void InitializeDefaultJumpTasks()
        {
            string customCategoryName = "Darbības";

            JumpTask jumpTaskUploadDocument = new JumpTask
            {
                Title = "Pievienot dokumentu pārbaudei",
                ApplicationPath = Assembly.GetExecutingAssembly().Location,
                Arguments = Enum.GetName(typeof(JumpTaskArguments), JumpTaskArguments.JumpTaskUploadDocument),
                Description = "Atvērt dialoga logu, lai izvēlētos dokumentu pārbaudei.",
                CustomCategory = customCategoryName
            };

            JumpTask jumpTaskOpenDocumentQueue = new JumpTask
            {
                Title = "Darbu tabula (saraksts)",
                ApplicationPath = Assembly.GetExecutingAssembly().Location,
                Arguments = Enum.GetName(typeof(JumpTaskArguments), JumpTaskArguments.JumpTaskOpenDocumentQueue),
                Description = "Atvērt darbu tabulas logu.",
                CustomCategory = customCategoryName
            };

            JumpTask jumpTaskOpenConfiguration = new JumpTask
            {
                Title = "Iestatījumi",
                ApplicationPath = Assembly.GetExecutingAssembly().Location,
                Arguments = Enum.GetName(typeof(JumpTaskArguments), JumpTaskArguments.JumpTaskOpenConfiguration),
                Description = "Atvērt iestatījuma logu.",
                CustomCategory = customCategoryName
            };

            JumpTask jumpTaskExit = new JumpTask
            {
                Title = "Iziet",
                ApplicationPath = Assembly.GetExecutingAssembly().Location,
                Arguments = Enum.GetName(typeof(JumpTaskArguments), JumpTaskArguments.JumpTaskExit),
                Description = "Apturēt programmas darbību.",
                CustomCategory = customCategoryName
            };

            jumpList.JumpItems.Add(jumpTaskUploadDocument);
            jumpList.JumpItems.Add(jumpTaskOpenDocumentQueue);

            jumpList.JumpItems.Add(jumpTaskOpenConfiguration);

            jumpList.JumpItems.Add(jumpTaskExit);
        }

        private void AddAutoStartupRegistryKey()
        {
            // The key is opened writable under HKCU, so no elevation is needed. The value name is
            // the assembly name, so repeated launches overwrite one entry instead of adding new
            // ones.
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);

            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            registryKey.SetValue(executingAssembly.GetName().Name, executingAssembly.Location);
            registryKey.Close();
        }
    }
}
