using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Norlelio.Docify.Domain.CodeContext.Model
{
    /// <summary>
    /// The solution as the code context panel shows it: one tree per project, whose files can be
    /// ticked for indexing.
    /// </summary>
    public class SolutionModel
    {
        public ObservableCollection<SolutionItemModel> SolutionItems { get; } = new ObservableCollection<SolutionItemModel>();

        /// <summary>
        /// The number of ticked files, in every project.
        /// </summary>
        public int CountCheckedItems()
        {
            return GetAllSelectedItems().Count;
        }

        /// <summary>
        /// The ticked files, in tree order.
        /// </summary>
        public List<SolutionItemModel> GetAllSelectedItems()
        {
            var selectedItems = new List<SolutionItemModel>();
            foreach (var item in SolutionItems)
            {
                item.CollectSelectedFiles(selectedItems);
            }
            return selectedItems;
        }

        /// <summary>
        /// Marks the file as indexed.
        /// </summary>
        public void SetItemUploaded(string filePath)
        {
            SolutionItemModel item = FindFile(filePath);
            if (item != null)
            {
                item.IsUploaded = true;
            }
        }

        /// <summary>
        /// Marks the file as not indexed: null (never uploaded, or removed from the index) by
        /// default, false when its indexing failed.
        /// </summary>
        public void SetItemUnUploaded(string filePath, bool? isUploaded = null)
        {
            SolutionItemModel item = FindFile(filePath);
            if (item != null)
            {
                item.IsUploaded = isUploaded;
            }
        }

        private SolutionItemModel FindFile(string filePath)
        {
            foreach (var item in SolutionItems)
            {
                SolutionItemModel found = item.FindFile(filePath);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A node of the solution tree: a project, a folder or a file. IsSelected is the tick box:
    /// ticking a node ticks everything under it, and a folder shows null when only some of its
    /// children are ticked. IsUploaded is null for a file never indexed, true once indexed, false
    /// when its indexing failed.
    /// </summary>
    public class SolutionItemModel : INotifyPropertyChanged
    {
        private string _name;
        private string _filePath;
        private bool _isFile;
        private bool? _isSelected = false;
        private bool? _isUploaded;
        private bool _isExpanded;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string FilePath
        {
            get => _filePath;
            set
            {
                _filePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        public bool IsFile
        {
            get => _isFile;
            set
            {
                _isFile = value;
                OnPropertyChanged(nameof(IsFile));
            }
        }

        public bool? IsSelected
        {
            get => _isSelected;
            set => SetIsSelected(value, true, true);
        }

        public bool? IsUploaded
        {
            get => _isUploaded;
            set
            {
                _isUploaded = value;
                OnPropertyChanged(nameof(IsUploaded));
            }
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public SolutionItemModel Parent { get; set; }

        public ObservableCollection<SolutionItemModel> Children { get; } = new ObservableCollection<SolutionItemModel>();

        /// <summary>
        /// Recomputes the tick of the parents from their children, up to the project.
        /// </summary>
        public void UpdateParentCheckedState()
        {
            Parent?.VerifyCheckedState();
        }

        internal void CollectSelectedFiles(List<SolutionItemModel> selectedItems)
        {
            if (IsFile && IsSelected == true)
            {
                selectedItems.Add(this);
            }
            foreach (var child in Children)
            {
                child.CollectSelectedFiles(selectedItems);
            }
        }

        internal SolutionItemModel FindFile(string filePath)
        {
            if (IsFile && FilePath == filePath)
            {
                return this;
            }
            foreach (var child in Children)
            {
                SolutionItemModel found = child.FindFile(filePath);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void SetIsSelected(bool? value, bool updateChildren, bool updateParent)
        {
            if (_isSelected == value)
            {
                return;
            }

            _isSelected = value;

            if (updateChildren && value.HasValue)
            {
                foreach (var child in Children)
                {
                    child.SetIsSelected(value, true, false);
                }
            }

            if (updateParent)
            {
                Parent?.VerifyCheckedState();
            }

            OnPropertyChanged(nameof(IsSelected));
        }

        private void VerifyCheckedState()
        {
            bool? state = null;
            for (int i = 0; i < Children.Count; i++)
            {
                bool? current = Children[i].IsSelected;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            SetIsSelected(state, false, true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
