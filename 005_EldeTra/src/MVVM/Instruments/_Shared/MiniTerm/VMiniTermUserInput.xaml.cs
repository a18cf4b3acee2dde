/*
 * Dialog that lets the user edit script variables. The constructor wraps each variable of the
 * script's extended variable map, optionally only those of one group, in a UserData item, and
 * TaskListDataTemplateSelector shows each item as a check box, combo box or text box according to
 * its Control parameter. Values stay in UserData.Value until OK, which calls Save on every item to
 * write them into the script's variable map and sets DialogResult to OK; closing any other way
 * writes nothing.
 */
using EldeTra.MVVM.MiniTerm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// Interaction logic for VMiniTermUserInput.xaml
    /// </summary>
    public partial class VMiniTermUserInput : Window
    {
        #region Class definitions

        /// <summary>
        /// One editable row of the dialog: Origin is the variable as read, Editable a new
        /// InstructionSetVariable built from it, and Value the bound value that Save writes back.
        /// </summary>
        public class UserData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            protected void OnPropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

                VerifyProperty(propertyName);
            }

            [Conditional("DEBUG")]
            private void VerifyProperty(string propertyName)
            {
                Type type = this.GetType();
                if (type.GetProperty(propertyName) == null)
                    Debug.WriteLine(String.Format("OnPropertyChanged was invoked with invalid property name {0}. {0} is not a public property of {1}.", propertyName, type.FullName));
            }

            private VMMiniTerm _vm;
            private object _value;
            public object Value { get { return _value; } set { _value = value; OnPropertyChanged("Value"); } }
            public List<string> ValueOptions { get; set; }
            public InstructionSetVariable Editable { get; private set; }
            public InstructionSetVariable Origin { get; private set; }

            /// <summary>
            /// The Control parameter, compared case-sensitively, decides how Value is initialised.
            /// A CheckBox value goes through bool.Parse, so "True" or "false" work but "1" fails,
            /// shows an error and leaves Value unset.
            /// </summary>
            public UserData(VMMiniTerm vm, InstructionSetVariable origin)
            {
                _vm = vm;
                this.Origin = origin;
                Editable = new InstructionSetVariable(origin);
                if (string.Compare(origin.Params.GetValue(SetVariableE.Control), "CheckBox", false) == 0)
                {
                    try
                    {
                        Value = bool.Parse(origin.Params.GetValue(SetVariableE.Value));
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("CheckBox errror (Variable " + origin.LabelOrName + ")!", "SetVariable error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else if (string.Compare(origin.Params.GetValue(SetVariableE.Control), "ComboBox", false) == 0)
                {
                    try
                    {
                        Value = origin.Params.GetValue(SetVariableE.Value);
                        // Options are split on ';' first and on ',' only if that yields at most
                        // one item: "a,b,c" has no ';', gives one item, and is then split on ','
                        // into three. If reading the options throws, an error is shown instead.
                        ValueOptions = origin.Params.GetValue(SetVariableE.ValueOptions).Split(';').ToList();
                        if (ValueOptions.Count <= 1)
                            ValueOptions = origin.Params.GetValue(SetVariableE.ValueOptions).Split(',').ToList();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Combobox with no items (Variable " + origin.LabelOrName + ")! Please define option items.", "SetVariable error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    Value = origin.Params.GetValue(SetVariableE.Value);
                }
            }

            /// <summary>
            /// Writes the current Value as a string into the script's variable map under the
            /// variable's Name; called for every item when OK is pressed.
            /// </summary>
            public virtual void Save()
            {
                _vm.ScriptObj.UpdateVariableMap(Origin.Params.GetValue(SetVariableE.Name), Value.ToString());
            }
        }

        /// <summary>
        /// How the dialog was closed: OK saved the values, anything else left them.
        /// </summary>
        public enum ResultE
        {
            Cancel,
            OK
        }

        #endregion Class definitions

        #region Constructor

        public VMiniTermUserInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read by the script after the modeless dialog has closed; stays Cancel unless OK was
        /// pressed.
        /// </summary>
        public new ResultE DialogResult { get; private set; } = ResultE.Cancel;

        private List<UserData> _items = new List<UserData>();
        private Dictionary<string, InstructionSetVariable> _variableMap;
        private VMMiniTerm _vm;
        /// <summary>
        /// filter is compared with each variable's Group parameter ignoring case, and a null or
        /// empty filter shows every variable. showCollapseExpand reveals the header checkbox and
        /// showUnSelect the select-all and unselect-all buttons; otherwise they are collapsed.
        /// </summary>
        public VMiniTermUserInput(VMMiniTerm vm, string title = null, string filter = null, bool showCollapseExpand = false, bool showUnSelect=false)
        {
            InitializeComponent();

            _vm = vm;

            Uri iconUri = null;
            if (_vm.IsStandalone)
            {
                iconUri = new Uri("pack://application:,,,/Resources/script.ico", UriKind.RelativeOrAbsolute);
            }
            else
            {
                iconUri = new Uri("pack://application:,,,/Images/gecko.ico", UriKind.RelativeOrAbsolute);
            }
            this.Icon = BitmapFrame.Create(iconUri);

            if (_vm.MiniTermWindow != null)
            {
                Owner = _vm.MiniTermWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            _variableMap = _vm.ScriptObj.ExtendedVariableMap;
            foreach (KeyValuePair<string, InstructionSetVariable> item in _vm.ScriptObj.ExtendedVariableMap)
            {
                if (string.IsNullOrEmpty(filter) || string.Equals(item.Value.Params.GetValue(SetVariableE.Group), filter, StringComparison.OrdinalIgnoreCase))
                {
                    _items.Add(new UserData(_vm, item.Value));
                }
            }
            // Variables with no Value but with a Default get the Default copied into their
            // Editable copy; this runs after each UserData was built, when Value had already been
            // read from Origin.
            foreach (UserData item in _items)
            {
                if (string.IsNullOrEmpty(item.Editable.Params.GetValue(SetVariableE.Value)) && !string.IsNullOrEmpty(item.Editable.Params.GetValue(SetVariableE.Default)))
                {
                    item.Editable.Params.SetValue(SetVariableE.Value, item.Editable.Params.GetValue(SetVariableE.Default));
                }
            }

            tbTitle.Text = title;
            icTodoList.ItemsSource = _items;

            if (showCollapseExpand)
            {
                chkHeader.Visibility = Visibility.Visible;
            }
            else
            {
                chkHeader.Visibility = Visibility.Collapsed;
            }

            if (showUnSelect)
            {
                btnHeaderSelectAll.Visibility = Visibility.Visible;
                btnHeaderUnselectAll.Visibility = Visibility.Visible;
            }
            else
            {
                btnHeaderSelectAll.Visibility = Visibility.Collapsed;
                btnHeaderUnselectAll.Visibility = Visibility.Collapsed;
            }
        }

        #endregion Constructor

        #region Event handlers

        /// <summary>
        /// Closes without saving, so DialogResult stays Cancel.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Focus moves to the OK button before saving, so an input whose binding updates on
            // lost focus has pushed its text into Value before Save reads it.
            BtnOK.Focus();
            foreach (UserData item in _items)
            {
                item.Save();
            }
            DialogResult = ResultE.OK;
            this.Close();
        }

        /// <summary>
        /// Checked and Unchecked events from item checkboxes are marked handled so they stop
        /// bubbling, while those from the header checkbox or the combo box toggle keep travelling.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsControl(e))
            {
                e.Handled = true;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsControl(e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A CheckBox is also a ToggleButton, so the second test sees checkboxes too; only the
        /// names chkHeader and uiComboBox count as controls.
        /// </summary>
        private bool IsControl(RoutedEventArgs e)
        {
            bool Result = false;
            if (e.OriginalSource is CheckBox && (e.OriginalSource as CheckBox).Name == "chkHeader")
            {
                Result = true;
            }
            if (e.OriginalSource is ToggleButton && (e.OriginalSource as ToggleButton).Name == "uiComboBox")
            {
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Gives initial focus to the first TextBox found in the item list, so typing can start
        /// straight away.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox txtBox = FindVisualChild<TextBox>(icTodoList);
            FocusManager.SetFocusedElement(icTodoList, txtBox);
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own descendants and before its next
        /// sibling, and the first match in that order is returned; null is returned when nothing
        /// matches or depObj is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        private void btnHeaderSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // The button's data context is expected to be the List<UserData> bound as the item
            // source; select-all sets every CheckBox item's Value to true.
            var viewModel = (sender as Button).DataContext as List<UserData>;
            UnSelectAll(viewModel, true);
        }

        private void btnHeaderUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (sender as Button).DataContext as List<UserData>;
            UnSelectAll(viewModel, false);
        }

        /// <summary>
        /// Only items whose Control is exactly "CheckBox" are changed; setting Value raises
        /// PropertyChanged so the bound checkboxes update, and nothing is saved until OK.
        /// </summary>
        private void UnSelectAll(List<UserData> items, bool select)
        {
            foreach (UserData item in items)
            {
                if (string.Compare(item.Editable.Params.GetValue(SetVariableE.Control),"CheckBox")==0)
                {
                    item.Value = select;
                }
            }
        }

        #endregion Event handlers
    }

    /// <summary>
    /// Chooses the row template from the Origin's Control parameter, case-sensitively:
    /// TemplateCheckBox, TemplateComboBox, or TemplateTextBox for anything else. FindResource
    /// searches upward from the container and throws if the key is missing; null is returned for
    /// non-UserData items or a container that is not a FrameworkElement.
    /// </summary>
    public class TaskListDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement FRE = container as FrameworkElement;

            if (FRE != null && item != null && item is VMiniTermUserInput.UserData)
            {
                VMiniTermUserInput.UserData taskItem = item as VMiniTermUserInput.UserData;

                if (string.Compare(taskItem.Origin.Params.GetValue(SetVariableE.Control), "CheckBox", false) == 0)
                {
                    return FRE.FindResource("TemplateCheckBox") as DataTemplate;
                }
                else if (string.Compare(taskItem.Origin.Params.GetValue(SetVariableE.Control), "ComboBox", false) == 0)
                {
                    return FRE.FindResource("TemplateComboBox") as DataTemplate;
                }
                else
                {
                    return FRE.FindResource("TemplateTextBox") as DataTemplate;
                }
            }

            return null;
        }
    }
}
