/*
 * Holds one conversation entry's state for a WPF list item and drives an inline rename flow
 * through commands. EditCommand puts the item into edit mode by showing save/cancel, graying the
 * background and re-raising focus. RenameCommand passes the id and current name to
 * RenameRequested, keeps that name as OriginalName and returns to view mode. CancelCommand returns
 * to view mode and puts OriginalName back. DeleteCommand only raises DeleteRequested, so the real
 * rename and delete work happens in the event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Norlelio.Docify.Domain.NewConversation.UseCase;
using Prism.Commands;

namespace Norlelio.Docify.Domain.NewConversation.Model
{
    public class NewConversationModel : INotifyPropertyChanged
    {
        private readonly INewConversationUseCase _newConversationUseCase;

        #region Properties

        public string Id { get; set; }
        public string Name { get; set; }
        public string Owner { get; set; }
        public string UpdatedAt { get; set; }
        public List<string> Tags { get; set; }
        public string CreatedAt { get; set; }
        public bool IsDeleted { get; set; }
        public bool AutoCreated { get; set; }
        public bool IsSummarizeName { get; set; }
        public bool IsActive { get; set; }
        public bool IsSelected { get; set; }
        private bool isSelectedFocus { get; set; }

        /// <summary>
        /// Raises PropertyChanged only when the value changes, unlike IsSelected, which never
        /// notifies.
        /// </summary>
        public bool IsSelectedFocus
        {
            get { return isSelectedFocus; }
            set
            {
                if (isSelectedFocus != value)
                {
                    isSelectedFocus = value;
                    OnPropertyChanged(nameof(IsSelectedFocus));
                }
            }
        }

        //binding properties
        private bool _isEdit = true;

        /// <summary>
        /// Starts true. EditAction sets it false while renaming, and RenameAction and CancelAction
        /// set it back to true, so true means the item is not being edited.
        /// </summary>
        public bool IsEdit
        {
            get { return _isEdit; }
            set
            {
                if (_isEdit != value)
                {
                    _isEdit = value;
                    OnPropertyChanged(nameof(IsEdit));
                }
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value. All three actions keep it
        /// opposite to _buttonSaveCancel.
        /// </summary>
        private Visibility _buttonOption;
        private Visibility _buttonSaveCancel = Visibility.Collapsed;

        public Visibility ButtonOption
        {
            get => _buttonOption;
            set
            {
                _buttonOption = value;
                OnPropertyChanged(nameof(ButtonOption));
            }
        }

        public Visibility ButtonSaveCancel
        {
            get => _buttonSaveCancel;
            set
            {
                _buttonSaveCancel = value;
                OnPropertyChanged(nameof(ButtonSaveCancel));
            }
        }

        private bool _isFocused;

        /// <summary>
        /// Notifies only on change, which is why EditAction sets it false and then true: a second
        /// edit still produces a fresh true notification.
        /// </summary>
        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                if (_isFocused != value)
                {
                    _isFocused = value;
                    OnPropertyChanged(nameof(IsFocused));
                }
            }
        }

        /// <summary>
        /// The initializer reads Application.Current.Resources, so constructing the model needs a
        /// running WPF Application.
        /// </summary>
        private SolidColorBrush _backGroundConversation =
            (SolidColorBrush)Application.Current.Resources["childBackground"];

        public SolidColorBrush BackGroundConversation
        {
            get => _backGroundConversation;
            set
            {
                _backGroundConversation = value;
                OnPropertyChanged(nameof(BackGroundConversation));
            }
        }

        /// <summary>
        /// The getter builds a new command each time, and the command acts on the item passed as
        /// its parameter.
        /// </summary>
        public ICommand EditCommand => new DelegateCommand<NewConversationModel>(EditAction);

        private void EditAction(NewConversationModel conversation)
        {
            conversation.IsFocused = false;
            conversation.IsEdit = false;
            conversation.ButtonOption = Visibility.Collapsed;
            conversation.ButtonSaveCancel = Visibility.Visible;
            conversation.BackGroundConversation =
                new SolidColorBrush((Color)ColorConverter.ConvertFromString("Gray"));
            conversation.IsFocused = true;
        }

        public event Action<string, string> DeleteRequested;

        public ICommand DeleteCommand => new DelegateCommand<NewConversationModel>(DeleteAction);

        private void DeleteAction(NewConversationModel conversation)
        {
            // With no subscribers, nothing happens.
            DeleteRequested?.Invoke(conversation.Id, conversation.Name);
        }

        public event Action<HistoryConversationRequestModel> RenameRequested;

        public ICommand RenameCommand => new DelegateCommand<NewConversationModel>(RenameAction);

        private void RenameAction(NewConversationModel conversation)
        {
            var request = new HistoryConversationRequestModel()
            {
                Id = conversation.Id,
                Name = conversation.Name,
            };

            // Handlers see the name as currently typed, and SetOriginalState then makes it the
            // point a later Cancel restores. For example, renaming "Draft" to "Notes" makes
            // "Notes" the restore point.
            RenameRequested?.Invoke(request);
            conversation.SetOriginalState();

            conversation.IsEdit = true;
            conversation.ButtonOption = Visibility.Visible;
            conversation.ButtonSaveCancel = Visibility.Collapsed;
            conversation.BackGroundConversation =
                (SolidColorBrush)Application.Current.Resources["childBackground"];
        }

        public ICommand CancelCommand => new DelegateCommand<NewConversationModel>(CancelAction);
        public string OriginalName { get; private set; }

        /// <summary>
        /// để lúc mở conversation cũ, true name do user nhập vào
        /// </summary>
        public void SetOriginalState()
        {
            OriginalName = Name;
        }

        /// <summary>
        /// Example: OriginalName is "Draft" and the user types "Notes" and then cancels, so Name
        /// becomes "Draft" again.
        /// </summary>
        private void CancelAction(NewConversationModel conversation)
        {
            // Khi click cancel, khôi phục lại name đã lưu trước đó
            IsEdit = true; // trở lại ban đầu
            ButtonOption = Visibility.Visible;
            ButtonSaveCancel = Visibility.Collapsed;
            BackGroundConversation =
                (SolidColorBrush)
                Application.Current.Resources["childBackground"]; //màu ban đầu quay trở lại ban đầu
            // OriginalName is set when the history list is loaded and again by RenameAction.
            conversation.Name = OriginalName; // Khôi phục tên gốc
            // Name is a plain auto-property that raises nothing itself, so the binding shows the
            // restored name only because of this call.
            OnPropertyChanged(nameof(Name));
        }
        /// <summary>
        /// Unlike CancelAction, this raises no PropertyChanged for Name.
        /// </summary>
        public void RestoreOriginalState()
        {
            Name = OriginalName;
        }


        #endregion



        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Each notifying setter routes through here, and a null PropertyChanged means no
        /// listeners, so nothing is raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
