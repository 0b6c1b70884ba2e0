/*
 * Turns a mouse release on the feedback list into a selection event. The selected entry's string
 * key is published through the feedback event handler, which is resolved from the service locator
 * when the control is built.
 */
using Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;
using Norlelio.Docify.Domain.FeedBack.Model;
using System.Collections.Generic;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Interaction logic for FeedBackWindow.xaml
    /// </summary>
    public partial class FeedBackWindow : System.Windows.Controls.UserControl
    {
        private readonly FeedBackEventHandler _feedBackEventHandler;

		public FeedBackWindow()
		{
			this.InitializeComponent();
			_feedBackEventHandler = ServiceLocator.Resolve<FeedBackEventHandler>();
		}
		public FeedBackWindow(MyToolWindowViewModel myToolWindowViewModel)
		{
			this.InitializeComponent();
			_feedBackEventHandler = ServiceLocator.Resolve<FeedBackEventHandler>();
		}

		private void FeedBackListBox_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			var selectedItem = FeedbackListBox.SelectedItem;
			// Only string-keyed pairs holding a FeedBackMockModel are acted on; a null selection
			// or any other item type publishes nothing.
			if (selectedItem is KeyValuePair<string, FeedBackMockModel> feedBackEntry)
			{
				string feedBackId = feedBackEntry.Key;
				_feedBackEventHandler.PublishEvent(this, new FeedBackEventArgs(feedBackId, FeedBackTypeEvent.UpdateSelection));
			}
		}
    }
}
