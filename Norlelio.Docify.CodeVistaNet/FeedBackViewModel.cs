/*
 * Backs a feedback panel that holds four fixed feedback entries keyed by slash-command strings.
 * Its close command publishes a CloseFeedBack event with empty data through the
 * FeedBackEventHandler resolved at construction.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Microsoft.VisualStudio.PlatformUI;
using Norlelio.Docify.Domain.FeedBack.Model;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;

namespace Norlelio.Docify.CodeVistaNet
{
    public class FeedBackViewModel : INotifyPropertyChanged
    {
        private readonly FeedBackEventHandler _feedBackEventHandler;
        public ObservableCollection<KeyValuePair<string, FeedBackMockModel>> FeedbackList { get; }
        public FeedBackViewModel()
        {

            // Keys are slash-command strings; each value carries a label and a one-line
            // description for that entry.
            FeedbackList = new ObservableCollection<KeyValuePair<string, FeedBackMockModel>>
            {
                new KeyValuePair<string, FeedBackMockModel>("/feedback_bug", new FeedBackMockModel { Command = "Feedback bug", Description = "Report bugs; please include a screenshot." }),
                new KeyValuePair<string, FeedBackMockModel>("/feedback_feature", new FeedBackMockModel { Command = "Feedback feature", Description = "Recommend a new feature." }),
                new KeyValuePair<string, FeedBackMockModel>("/feedback_support_ticket", new FeedBackMockModel { Command = "Feedback support ticket", Description = "Request support from the team to resolve issues." }),
                new KeyValuePair<string, FeedBackMockModel>("/feedback_comments", new FeedBackMockModel{Command = "Feedback comments", Description = "General comments."}),
            };
            // Resolved after the list is built and assumed non-null.
            _feedBackEventHandler = ServiceLocator.Resolve<FeedBackEventHandler>()!;


        }
        #region Action

        public ICommand ActionCloseFeedBack => new DelegateCommand(() => CloseFeedBack());


        #endregion

        #region Function
        /// <summary>
        /// Publishes without awaiting anything; the listeners decide how the panel closes.
        /// </summary>
        private async void CloseFeedBack()
        {
            _feedBackEventHandler.PublishEvent(this, new FeedBackEventArgs("", FeedBackTypeEvent.CloseFeedBack));
        }
        /// <summary>
        /// Raises PropertyChanged for the named property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
