/*
 * Holds the state behind the filtered combo box: layout sizes and visibilities, caption texts, the
 * filtered item list and the current selection. The constructor copies into Data only the items
 * that pass the criteria, then builds the command. Each notifying property's setter skips
 * unchanged values and otherwise raises PropertyChanged so bindings refresh. Setting SelectedItem
 * also raises SelectionChangedEvent, and running the command raises ApplyEvent with the current
 * selection.
 */
using System;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.Command;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter
{
    public class VMComboBoxWithFilter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so each setter calls
        /// this without arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Properties

        #region Height

        public GridLength Height
        {
            get => _height;
            set
            {
                // GridLength equality compares both the value and the unit type, so Auto and one
                // pixel count as different and the change notifies.
                if (value == _height) return;
                _height = value;
                OnPropertyChanged();
            }
        }

        #endregion Height

        #region DescriptionWidth

        public GridLength DescriptionWidth
        {
            get => _descriptionWidth;
            set
            {
                if (value == _descriptionWidth) return;
                _descriptionWidth = value;
                OnPropertyChanged();
            }
        }

        #endregion DescriptionWidth

        #region DescriptionVisibility

        public Visibility DescriptionVisibility
        {
            get => _descriptionVisibility;
            set
            {
                if (value == _descriptionVisibility) return;
                _descriptionVisibility = value;
                OnPropertyChanged();
            }
        }

        #endregion DescriptionVisibility

        #region DataWidth

        public GridLength DataWidth
        {
            get => _dataWidth;
            set
            {
                if (value == _dataWidth) return;
                _dataWidth = value;
                OnPropertyChanged();
            }
        }

        #endregion DataWidth

        #region ActionWidth

        public GridLength ActionWidth
        {
            get => _actionWidth;
            set
            {
                if (value == _actionWidth) return;
                _actionWidth = value;
                OnPropertyChanged();
            }
        }

        #endregion ActionWidth

        #region ActionVisibility

        public Visibility ActionVisibility
        {
            get => _actionVisibility;
            set
            {
                if (value == _actionVisibility) return;
                _actionVisibility = value;
                OnPropertyChanged();
            }
        }

        #endregion ActionVisibility

        #region Event Action

        /// <summary>
        /// Raised from the SelectedItem setter whenever the selection actually changes, before
        /// PropertyChanged.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChangedEvent;

        public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

        /// <summary>
        /// Raised only when RelayCommandClick runs. It reuses the selection event args type to
        /// carry the applied item.
        /// </summary>
        public event ApplyEventHandler ApplyEvent;

        public delegate void ApplyEventHandler(object sender, SelectionChangedEventArgs e);

        private void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangedEvent?.Invoke(this, e);
        }

        private void OnApply(SelectionChangedEventArgs e)
        {
            ApplyEvent?.Invoke(this, e);
        }

        #endregion Event Action

        #region RelayCommandSelectionClick

        public RelayCommand RelayCommandClick { get; private set; }

        /// <summary>
        /// For example, with two filtered items and none selected this returns false, and selecting
        /// one makes it true. A null or empty Data also disables the command.
        /// </summary>
        private bool CanExecuteRelayCommandClick() => Data != null && Data.Count > 0 && SelectedItem != null;

        private void OnRunRelayCommandSelectionClick()
        {
            OnApply(new SelectionChangedEventArgs(SelectedItem));
        }

        #endregion RelayCommandSelectionClick

        #region Criteria

        public ICriteria Criteria
        {
            get => _criteria;
            set
            {
                // Changing Criteria after construction only notifies. Data is not filtered again.
                if (value == _criteria) return;
                _criteria = value;
                OnPropertyChanged();
            }
        }

        #endregion Criteria

        #region Description

        public string Description
        {
            get => _description;
            set
            {
                if (value == _description) return;
                _description = value;
                OnPropertyChanged();
            }
        }

        #endregion Description

        #region Data

        public ObservableCollection<IListItem> Data
        {
            get => _data;
            set
            {
                if (value == _data) return;
                _data = value;
                OnPropertyChanged();
            }
        }

        #endregion Data

        #region SelectedItem

        public IListItem SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Interfaces cannot overload ==, so this compares references. Reassigning the same
                // item raises nothing, while setting null raises both events with a null item.
                if (value == _selectedItem) return;
                _selectedItem = value;
                // Listeners of SelectionChangedEvent already see the new value, but bound views
                // are told of it only afterwards.
                OnSelectionChanged(new SelectionChangedEventArgs(SelectedItem));
                OnPropertyChanged();
            }
        }

        #endregion SelectedItem

        #region Action

        public string Action
        {
            get => _action;
            set
            {
                if (value == _action) return;
                _action = value;
                OnPropertyChanged();
            }
        }

        #endregion Action

        #region Fields

        private GridLength _height = GridLength.Auto;
        private GridLength _descriptionWidth = GridLength.Auto;
        private GridLength _dataWidth = GridLength.Auto;
        private GridLength _actionWidth = GridLength.Auto;
        /// <summary>
        /// Both visibilities start at the enum default, Visible, while the widths start at Auto.
        /// </summary>
        private Visibility _descriptionVisibility;
        private Visibility _actionVisibility;
        /// <summary>
        /// These are the default captions until callers set Description and Action.
        /// </summary>
        private string _description = "Description";
        private ICriteria _criteria;
        private ObservableCollection<IListItem> _data;
        private IListItem _selectedItem;
        private string _action = "Action";

        #endregion Fields

        #endregion Properties

        #region Constructors

        public VMComboBoxWithFilter(IEnumerable<IListItem> data, ICriteria criteria)
        {
            // Criteria must be assigned first, because the loop below passes this property to each
            // item's IsComplied check.
            Criteria = criteria;

            Data = new ObservableCollection<IListItem>();
            // data must not be null, because foreach over null throws. Items whose IsComplied
            // returns false are dropped; for example, three items of which two comply give a Data
            // of two.
            foreach (var d in data)
            {
                if (d.IsComplied(Criteria)) Data.Add(d);
            }
            // The command is built last, with OnRunRelayCommandSelectionClick as its action and
            // CanExecuteRelayCommandClick as its guard, so the guard reads the already filtered
            // Data.
            RelayCommandClick = new RelayCommand(OnRunRelayCommandSelectionClick, CanExecuteRelayCommandClick);
        }

        #endregion Constructors
    }
}
