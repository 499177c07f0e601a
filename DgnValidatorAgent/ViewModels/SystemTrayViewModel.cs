/*
 * Drives the system tray icon and coordinates the agent. The constructor creates the ProgramData
 * folder, the child view models and a queue controller that notifies both this class and the queue
 * view model. With a file argument and an email containing '@' it queues that file; otherwise it
 * opens settings. It then opens the queue window and starts two background loops. A named-pipe
 * server takes arguments from later launches, and a jump-list refresher lists documents open in
 * known CAD processes. The tray context menu is rebuilt from the same window titles whenever it
 * opens, and controller callbacks raise balloon tips.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;
using DgnValidatorAgent.Controllers;
using DgnValidatorAgent.Helpers;
using DgnValidatorAgent.Views;
using System.Windows.Shell;

namespace DgnValidatorAgent.ViewModels
{
	public class SystemTrayViewModel : INotifyPropertyChanged, IViewDocumentQueue
	{
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Cleared and refilled each time the tray context menu opens.
		/// </summary>
		public ObservableCollection<ContextMenuSubitem> CollectionActiveDocumentSubmenu { get; set; } = new ObservableCollection<ContextMenuSubitem>();

		public class ContextMenuSubitem
		{
			public string DisplayName { get; set; }
			public ICommand Command { get; set; }
		}

		/// <summary>
		/// Processes whose main window titles are scanned for an open .dgn or .dwg file name.
		/// </summary>
		private readonly string[] ProcessNames = new[] {"draft", "ustation", "PowerSurvey", "powermap", "acad"};
		/// <summary>
		/// Used for window-title matching, as arguments to the helper executable and to build the
		/// file dialog filter.
		/// </summary>
		public static readonly string[] ValidFileExtensions = new[] {".dgn", ".dwg"};
		private ConfigurationViewModel configurationViewModel = null;
		private DocumentQueueViewModel documentQueueViewModel = null;
		private IControllerDocumentQueue controllerDocumentQueue = null;
		private TaskbarIcon taskbarIcon = null;
		/// <summary>
		/// Open windows are found by title substring, so changing these window titles breaks
		/// detection of an already open window.
		/// </summary>
		private const string DocumentQueueWindowNameContains = "saraksts";
		private const string ConfigurationWindowNameContains = "Iestatījumi";
		/// <summary>
		/// Resolves to the ProgramData folder plus ProgrammDataFolderName; the constructor creates
		/// it.
		/// </summary>
		public readonly string PathForLocalDocumentQueue = $"{KnownFolders.GetPath(KnownFolder.ProgramData)}\\{ProgrammDataFolderName}";
		private const string ProgrammDataFolderName = "DgnValidatorAgent";
		private JumpList jumpList;
		/// <summary>
		/// Jump tasks in this category are rebuilt by the monitoring loop; items in other
		/// categories are kept.
		/// </summary>
		private const string openedDocumentCategoryName = "Pārbaudīt atvērto dokumentu";
		private string iconSource;

		public SystemTrayViewModel()
		{
			// Does nothing if the folder already exists.
			Directory.CreateDirectory(PathForLocalDocumentQueue);
			iconSource = @"/Images/Mirilin_128.ico";
			configurationViewModel = new ConfigurationViewModel();
			documentQueueViewModel = new DocumentQueueViewModel();
			controllerDocumentQueue = new ControllerDocumentQueue(new List<IViewDocumentQueue>() {documentQueueViewModel, this});

			// Polls once a second until App has created its tray icon, then subscribes to its
			// events; the balloon-tip callbacks below read this field.
			Task.Factory.StartNew(() =>
			{
				while (taskbarIcon == null)
				{
					Task.Delay(1000).Wait();
					taskbarIcon = ((App) Application.Current).taskbarIcon;
				}

				taskbarIcon.TrayBalloonTipClicked += TaskbarIcon_TrayBalloonTipClicked;
				taskbarIcon.TrayContextMenuOpen += TaskbarIcon_TrayContextMenuOpen;
			});


			string arg = ((App) Application.Current).argumentFilePath;
			// Configuration opens when no file argument was given, or when the stored email has no
			// '@'; a file is queued only when both conditions pass.
			if (arg == null || !Properties.Settings.Default.UserEmail.Contains("@"))
			{
				OpenConfigurationCommand.Execute(null);
			}
			else
			{ 
				controllerDocumentQueue.PutDocumentInQueue(arg);
			}
			
			// The queue window is opened on every start, after either branch.
			OpenDocumentQueueCommand.Execute(null);
			StartNpcStreamServer();

			// Assigned before StartOpenedFileMonitoring because the loop reads jumpList.
			jumpList = ((App)Application.Current).jumpList;

			StartOpenedFileMonitoring();
			jumpList.JumpItemsRejected += JumpList_JumpItemsRejected;
		}
		private void JumpList_JumpItemsRejected(object sender, JumpItemsRejectedEventArgs e)
		{
			// Each rejected item is added back to the list; an item whose add fails is dropped
			// silently.
			foreach (var rejectedItem in e.RejectedItems)
			{
				try
				{
					jumpList.JumpItems.Add(rejectedItem);
				}
				catch
				{
				}
			}
		}

		private void TaskbarIcon_TrayContextMenuOpen(object sender, RoutedEventArgs e)
		{
			CollectionActiveDocumentSubmenu.Clear();
			foreach (var processName in ProcessNames)
			{
				foreach (var process in Process.GetProcessesByName(processName))
				{
					// Picks the first space-separated title token containing a valid extension and
					// trims brackets, e.g. "Drawing [plan.dgn] - X" gives "plan.dgn"; a name
					// containing spaces yields only the token holding the extension.
					var activeDocumentName = process.MainWindowTitle.Split(' ').Where(x=>ValidFileExtensions.Any(x.Contains)).FirstOrDefault()?.Trim('[',']');
					if (!String.IsNullOrEmpty(activeDocumentName))
					{
						var item = new ContextMenuSubitem();
						item.DisplayName = activeDocumentName;
						// The helper executable sits in the application base directory and
						// receives the process name, document name and each extension, e.g.
						// "ustation plan.dgn .dgn .dwg".
						string path = AppDomain.CurrentDomain.BaseDirectory + "Get file details from handle.exe";
						string arguments = $"{processName} {activeDocumentName}";
						foreach (var s in ValidFileExtensions)
						{
							arguments += $" {s}";
						}
						item.Command = new DelegateCommand
						{
							CanExecuteFunc = () => Properties.Settings.Default.UserEmail.Contains("@"),
							CommandAction = () =>
							{
								// The helper starts without a shell or window, and nothing waits
								// for it to exit.
								new Process
								{
									StartInfo =
									{
										UseShellExecute = false,
										CreateNoWindow = true,
										FileName = path,
										Arguments = arguments
									}
								}.Start();
							}
						};
						CollectionActiveDocumentSubmenu.Add(item);
					}
				}
			}
			// Notifies the binding so the context menu shows the rebuilt items.
			OnPropertyChanged("CollectionActiveDocumentSubmenu");
		}

		private void StartOpenedFileMonitoring()
		{
			// Runs until the process ends, refreshing the jump list about every two seconds.
			Task.Factory.StartNew(async () =>
			{
				while (true)
				{
					try
					{
						// Snapshot of the items outside the opened-document category, taken before
						// clearing.
						var currentJumpItems = jumpList.JumpItems.Where(x => !x.CustomCategory.Contains(openedDocumentCategoryName)).ToArray();

						// With an empty jump list nothing is rebuilt; the loop only waits.
						if (jumpList.JumpItems.Count > 0)
						{
							// Clearing and re-adding the kept items drops the opened-document
							// tasks from the previous cycle before the current ones are added.
							jumpList.JumpItems.Clear();

							foreach (var jumpItem in currentJumpItems)
							{
								jumpList.JumpItems.Add(jumpItem);
							}

							foreach (var processName in ProcessNames)
							{
								foreach (var process in Process.GetProcessesByName(processName))
								{
									var activeDocumentName = process.MainWindowTitle.Split(' ')
										.Where(x => ValidFileExtensions.Any(x.Contains))
										.FirstOrDefault()?.Trim('[', ']');
									if (!String.IsNullOrEmpty(activeDocumentName))
									{
										string path = AppDomain.CurrentDomain.BaseDirectory + "Get file details from handle.exe";
										string arguments = $"{processName} {activeDocumentName}";
										foreach (var s in ValidFileExtensions)
										{
											arguments += $" {s}";
										}

										var t = new JumpTask()
										{
											Title = activeDocumentName,
											ApplicationPath = path,
											Arguments = arguments,
											Description = "Pievienot atvērto dokumentu rindai.",
											CustomCategory = openedDocumentCategoryName
										};

										jumpList.JumpItems.Add(t);
									}
								}

								// The count includes the retained items; Apply runs on the UI
								// thread through the dispatcher once more than four items exist,
								// checked after each process name.
								if (jumpList.JumpItems.Count > 4)
								{
									Application.Current.Dispatcher.Invoke(() =>
									{
										jumpList.Apply();
									});
								}
							}
						}

						await Task.Delay(2000);
					}
					catch (Exception)
					{
					}
				}
			});
		}

		private void StartNpcStreamServer()
		{
			Task.Factory.StartNew(() =>
			{
				while (true)
				{
					// Each iteration creates a fresh pipe that grants read/write only to the
					// current Windows user.
					PipeSecurity piper = new PipeSecurity();
					PipeAccessRule pipeAccessRule = new PipeAccessRule(WindowsIdentity.GetCurrent().User,
						PipeAccessRights.ReadWrite, AccessControlType.Allow);
					piper.AddAccessRule(pipeAccessRule);

					// Only one server instance is allowed for this name, so the pipe must be
					// closed before the next iteration can create it again.
					NamedPipeServerStream pipeServer = new NamedPipeServerStream((Application.Current as App).npcName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, int.MaxValue, int.MaxValue, piper);
					StreamReader sr = new StreamReader(pipeServer);
					StreamWriter sw = new StreamWriter(pipeServer);

					try
					{
						pipeServer.WaitForConnection();
						// A later launch sends one line: either an App.JumpTaskArguments member
						// name or a file path.
						string nextInstanceArgument = sr.ReadLine();

						// An empty line gets NoArgumentError and nothing runs.
						if (String.IsNullOrEmpty(nextInstanceArgument))
						{
							sw.WriteLine(App.NpcCommunicationCodes.NoArgumentError);
							sw.Flush();
						}
						else if (!Properties.Settings.Default.UserEmail.Contains("@") && Enum.GetName(typeof(App.JumpTaskArguments), App.JumpTaskArguments.JumpTaskOpenConfiguration) != nextInstanceArgument)
						{
							// Without '@' in the stored email, only the open-configuration
							// argument is accepted; anything else gets InvalidEmailAddress.
							sw.WriteLine(App.NpcCommunicationCodes.InvalidEmailAddress);
							sw.Flush();
						}
						else
						{
							// Invoke blocks until the UI thread has run the command or queued the
							// file, so OK is written only after that work.
							Application.Current.Dispatcher.Invoke(() =>
							{
								// The argument is compared with enum member names; anything that
								// matches none of them is treated as a file path and queued.
								if (Enum.GetName(typeof(App.JumpTaskArguments), App.JumpTaskArguments.JumpTaskUploadDocument) == nextInstanceArgument)
								{
									UploadDocumentCommand.Execute(null);
								}
								else if (Enum.GetName(typeof(App.JumpTaskArguments), App.JumpTaskArguments.JumpTaskOpenConfiguration) == nextInstanceArgument)
								{
									OpenConfigurationCommand.Execute(null);
								}
								else if (Enum.GetName(typeof(App.JumpTaskArguments), App.JumpTaskArguments.JumpTaskOpenDocumentQueue) == nextInstanceArgument)
								{
									OpenDocumentQueueCommand.Execute(null);
								}
								else if (Enum.GetName(typeof(App.JumpTaskArguments), App.JumpTaskArguments.JumpTaskExit) == nextInstanceArgument)
								{
									ExitApplicationCommand.Execute(null);
								}
								else
								{
									controllerDocumentQueue.PutDocumentInQueue(nextInstanceArgument);
								}
							});

							// OK goes back for every accepted argument, including queued file
							// paths.
							sw.WriteLine(App.NpcCommunicationCodes.OK);
							sw.Flush();
						}
					}
					catch (IOException)
					{
						// Otrā instance atvienojās pirms atbildes: gaida nākamo savienojumu
					}
					finally
					{
						// Closing in finally frees the pipe name for the next loop iteration, even
						// after an IOException.
						pipeServer.Close();
					}
				}
			});
		}

		private void TaskbarIcon_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
		{
			// Clicking any balloon tip opens the queue window, or brings it to the front.
			OpenDocumentQueueCommand.Execute("");
		}

		public string IconSource
		{
			get { return iconSource; }
			set { iconSource = value; OnPropertyChanged("IconSource"); }
		}

		public ICommand UploadDocumentCommand
		{
			get
			{
				// A new command object is created on every get; it can run only while the stored
				// email contains '@'.
				return new DelegateCommand
				{
					CanExecuteFunc = () => Properties.Settings.Default.UserEmail.Contains("@"),
					CommandAction = () =>
					{
						OpenFiledialog();
					}
				};
			}
		}

		public ICommand OpenDocumentQueueCommand
		{
			get
			{
				return new DelegateCommand
				{
					CommandAction = () =>
					{
						// An already open queue window is brought to the front instead of opening
						// a second one.
						if (!Application.Current.Windows.OfType<Window>().Any(w => w.Title.Contains(DocumentQueueWindowNameContains)))
						{
							ViewDocumentQueue vdq = new ViewDocumentQueue(documentQueueViewModel);
							vdq.Show();
						}
						else
						{
							BringDocumentQueueWindowToFront();
						}
					}
				};
			}
		}

		public ICommand OpenConfigurationCommand
		{
			get
			{
				return new DelegateCommand
				{
					CanExecuteFunc = () => !Application.Current.Windows.OfType<Window>().Any(w => w.Title.Contains(ConfigurationWindowNameContains)),
					CommandAction = () =>
					{
						if (!Application.Current.Windows.OfType<Window>().Any(w => w.Title.Contains(ConfigurationWindowNameContains)))
						{
							ViewConfiguration viewConfiguration = new ViewConfiguration(configurationViewModel);
							viewConfiguration.Show();
						}
					}
				};
			}
		}

		public ICommand ExitApplicationCommand
		{
			get
			{
				return new DelegateCommand
				{
					CommandAction = () =>
					{
						// Shutdown ends the application, which also ends the background loops
						// started above.
						Application.Current.Shutdown();
					}
				};
			}
		}

		private void OpenFiledialog()
		{
			// InvokeAsync queues the dialog and returns at once, so a pipe request for an upload
			// is answered before the user picks files.
			Application.Current.Dispatcher.InvokeAsync(() =>
			{
				var dlg = new Microsoft.Win32.OpenFileDialog();

				dlg.Multiselect = true;

				string filter = "Atbalstītie paplašinājumi (*";

				foreach (var ext in ValidFileExtensions)
				{
					filter += $"{ext};*";
				}

				// Trace with .dgn and .dwg: the loop gives "…(*.dgn;*.dwg;*"; dropping the last
				// two characters and appending gives "…(*.dgn;*.dwg)|*".
				filter = filter.Substring(0, filter.Length - 2) + ")|*";

				foreach (var ext in ValidFileExtensions)
				{
					filter += $"{ext};*";
				}

				// The second loop gives "…|*.dgn;*.dwg;*"; trimming ";*" leaves the pattern
				// "*.dgn;*.dwg".
				dlg.Filter = filter.Substring(0, filter.Length - 2);

				bool? result = dlg.ShowDialog();

				if (result == true)
				{
					foreach (var filePath in dlg.FileNames)
					{
						// Each selected file is queued on its own.
						controllerDocumentQueue.PutDocumentInQueue(filePath);
					}
				}
			});
		}

		private void BringDocumentQueueWindowToFront()
		{
			// Called only when a window with this title exists; a minimized window is restored,
			// otherwise it is activated.
			var window = Application.Current.Windows.OfType<Window>().Where(w => w.Title.Contains(DocumentQueueWindowNameContains)).FirstOrDefault();
			if (window.WindowState == WindowState.Minimized)
			{
				Application.Current.Windows.OfType<Window>()
				.Where(w => w.Title.Contains(DocumentQueueWindowNameContains)).FirstOrDefault().WindowState = WindowState.Normal;
			}
			else
			{
				Application.Current.Windows.OfType<Window>()
				.Where(w => w.Title.Contains(DocumentQueueWindowNameContains)).FirstOrDefault().Activate();
			}
		}

		public void DocumentStatusReceived(Document document)
		{
			// The balloon is shown only the first time a checked status arrives; marking the job
			// as checked stops later updates from repeating it.
			if (document.Status == true && !document.HasBeenChecked)
			{
				taskbarIcon.ShowBalloonTip($"{document.Name} pārbaudīts!",
				$"Kļūdas kopā: {document.Errors}. Neizlabotās kļūdas: {document.ErrorsLeft}.", BalloonIcon.Info);
				controllerDocumentQueue.DocumentHasBeenChecked(document.HashJobId);
			}
		}

		public void InvalidExtensionReceived(string invalidExtension)
		{
			taskbarIcon.ShowBalloonTip($"Kļūda!", $"Neatbalstīts dokumenta paplašinājums {invalidExtension}", BalloonIcon.Error);
		}

		public void DocumentUploaded(uint workId)
		{
			taskbarIcon.ShowBalloonTip($"Dokuments pievienots pārbaudei!", $"Dokumenta ID {workId}", BalloonIcon.Info);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public void FailedToUploadDocument(string serverResponse)
		{
			// The message box runs on the UI thread because this callback can arrive from another
			// thread.
			Application.Current.Dispatcher.Invoke(() =>
			{
				Xceed.Wpf.Toolkit.MessageBox.Show($"Neizdevās pievienot dokumentu pārbaudei! {serverResponse}", "Kļūda", MessageBoxButton.OK, MessageBoxImage.Error);
			});
		}
	}
}
