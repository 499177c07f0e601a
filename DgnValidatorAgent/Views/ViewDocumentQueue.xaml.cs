/*
 * Code-behind of the job table window: it loads the XAML and binds it to the given
 * DocumentQueueViewModel through DataContext.
 */
using System.Windows;
using DgnValidatorAgent.ViewModels;

namespace DgnValidatorAgent.Views
{
	/// <summary>
	/// Darbu tabulas logs
	/// </summary>
	public partial class ViewDocumentQueue : Window
	{
		public ViewDocumentQueue(DocumentQueueViewModel documentQueueViewModel)
		{
			InitializeComponent();
			DataContext = documentQueueViewModel;
		}
	}
}
