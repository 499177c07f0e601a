/*
 * Code-behind of the settings window: it loads the XAML and binds it to the given
 * ConfigurationViewModel by making it the DataContext.
 */
using System.Windows;
using DgnValidatorAgent.ViewModels;

namespace DgnValidatorAgent.Views
{
	/// <summary>
	/// Iestatījumu logs
	/// </summary>
	public partial class ViewConfiguration : Window
	{
		public ViewConfiguration(ConfigurationViewModel configurationViewModel)
		{
			InitializeComponent();
			DataContext = configurationViewModel;
		}
	}
}
