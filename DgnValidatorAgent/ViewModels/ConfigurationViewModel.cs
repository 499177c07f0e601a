/*
 * Backs the settings window. It reads the status check interval and the user email from
 * application settings when constructed. On every set it writes the value back, saves the settings
 * at once and raises PropertyChanged so bindings refresh. A command closes whichever configuration
 * window is passed to it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Shell;
using DgnValidatorAgent.Helpers;
using DgnValidatorAgent.Views;

namespace DgnValidatorAgent.ViewModels
{
	public class ConfigurationViewModel : INotifyPropertyChanged
	{
		private uint documentStatusCheckInterval = Properties.Settings.Default.DocumentStatusCheckInterval;
		private string userEmail = Properties.Settings.Default.UserEmail;
		public DelegateCommand<ViewConfiguration> CloseConfigurationView
		{
			get
			{
				// A new command object is returned on every get; its parameter must be the
				// ViewConfiguration window to close.
				return new DelegateCommand<ViewConfiguration>(x =>
					{
						x.Close();
					});
			}
		}
		public uint DocumentStatusCheckInterval
		{
			get
			{
				return documentStatusCheckInterval;
			}
			set
			{
				// No range check: any value, including zero, is stored and saved as given.
				documentStatusCheckInterval = value;
				Properties.Settings.Default.DocumentStatusCheckInterval = documentStatusCheckInterval;
				Properties.Settings.Default.Save();
				OnPropertyChanged("DocumentStatusCheckInterval");
			}
		}
		public string UserEmail
		{
			get
			{
				return userEmail;
			}
			set
			{
				// No format check here; other code treats the email as valid only when it contains
				// '@'.
				userEmail = value;
				Properties.Settings.Default.UserEmail = userEmail;
				Properties.Settings.Default.Save();
				OnPropertyChanged("UserEmail");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
