using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.Command;

namespace DRASATIX.WPF.Tools.UserControls.MiniTerm
{
    /// <summary>
    /// View model of one node of the command tree; wraps an MCommand and its children.
    /// </summary>
    public class VmCommand : ObservableClass
    {
        private bool _isExpanded;

        public VmCommand(MCommand model, VmCommand parent = null)
        {
            Model = model;
            Parent = parent;
            _isExpanded = model.IsExpanded;
            Children = new ObservableCollection<VmCommand>(
                (model.Groups ?? new ObservableCollection<MCommand>()).Select(c => new VmCommand(c, this)));
        }

        public MCommand Model { get; private set; }

        public VmCommand Parent { get; private set; }

        public ObservableCollection<VmCommand> Children { get; private set; }

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                Model.IsExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// A detached copy of this node without children, for editing.
        /// </summary>
        public VmCommand Copy()
        {
            return new VmCommand(Model.CloneWithoutGroups());
        }

        /// <summary>
        /// Takes over the fields of the edited copy; the children stay.
        /// </summary>
        public void Modify(VmCommand copy)
        {
            Model.ModifyWithoutGroups(copy.Model);
        }

        /// <summary>
        /// True when the edited copy differs from the node in name, command, description or
        /// enabled state; false when either is missing.
        /// </summary>
        public static bool HasChanges(VmCommand item, VmCommand copy)
        {
            if (item == null || copy == null)
                return false;

            return item.Model.Name != copy.Model.Name ||
                   item.Model.Command != copy.Model.Command ||
                   item.Model.Description != copy.Model.Description ||
                   item.Model.Enabled != copy.Model.Enabled;
        }

        public IEnumerable<VmCommand> SelfAndDescendants()
        {
            yield return this;
            foreach (VmCommand child in Children)
            {
                foreach (VmCommand item in child.SelfAndDescendants())
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>
    /// View model of the MiniTerm command tree: the groups of an MMiniTerm, the selected command
    /// with an editable copy, and a search by name.
    /// </summary>
    public class VmCommandTree : ObservableClass
    {
        private VmCommand _selectedItem;
        private VmCommand _selectedItemCopy;
        private string _searchText = string.Empty;
        private IEnumerator<VmCommand> _matches;

        public VmCommandTree(MMiniTerm commands)
        {
            FirstGeneration = new ObservableCollection<VmCommand>(
                (commands.Groups ?? new ObservableCollection<MCommand>()).Select(c => new VmCommand(c)));
            SearchCommand = new RelayCommand(ExecuteSearch, () => !string.IsNullOrEmpty(SearchText));
        }

        public ObservableCollection<VmCommand> FirstGeneration { get; private set; }

        public RelayCommand SearchCommand { get; private set; }

        /// <summary>
        /// Selecting a command also makes a fresh copy of it for editing.
        /// </summary>
        public VmCommand SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
                SelectedItemCopy = value?.Copy();
            }
        }

        public VmCommand SelectedItemCopy
        {
            get => _selectedItemCopy;
            set
            {
                _selectedItemCopy = value;
                RaisePropertyChanged(nameof(SelectedItemCopy));
            }
        }

        /// <summary>
        /// A new text restarts the search from the top of the tree.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (value == _searchText)
                    return;
                _searchText = value;
                _matches = null;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Selects the next command whose name contains the search text (case-insensitive) and
        /// expands its parents; after the last match it starts again at the first.
        /// </summary>
        private void ExecuteSearch()
        {
            if (_matches == null || !_matches.MoveNext())
            {
                _matches = FirstGeneration.SelectMany(g => g.SelfAndDescendants())
                                          .Where(c => c.Model.Name != null && c.Model.Name.IndexOf(SearchText, System.StringComparison.OrdinalIgnoreCase) >= 0)
                                          .ToList().GetEnumerator();
                if (!_matches.MoveNext())
                    return;
            }

            VmCommand match = _matches.Current;
            for (VmCommand p = match.Parent; p != null; p = p.Parent)
            {
                p.IsExpanded = true;
            }
            SelectedItem = match;
        }
    }
}
