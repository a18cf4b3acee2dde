// Stand-in for the PropertyGrid control of the Extended WPF Toolkit (Xceed.Wpf.Toolkit), which no
// package serves. A small working grid: it lists the browsable properties of SelectedObject under
// their categories (ordered by [CategoryOrder], then by name) with their display names, and edits
// them with a combo box (a property with [ItemsSource] or an enum), a check box (bool) or a text
// box (anything else, converted by the property's TypeConverter when the box loses focus or on
// Enter). Each change sets the property and raises PropertyValueChanged with the old and the new
// value. When the object raises PropertyChanged, the grid shows the new values, and lays itself out
// anew if the set of browsable properties changed. It has no search, sorting buttons, custom
// editors, expandable sub-objects or description pane.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit.PropertyGrid")]

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Handles a property change made in the grid.
    /// </summary>
    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    /// <summary>
    /// A property value changed in the grid.
    /// </summary>
    public class PropertyValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The change from oldValue to newValue.
        /// </summary>
        public PropertyValueChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Value before the change.
        /// </summary>
        public object OldValue { get; }

        /// <summary>
        /// Value after the change.
        /// </summary>
        public object NewValue { get; }
    }

    /// <summary>
    /// Shows and edits the properties of SelectedObject.
    /// </summary>
    public class PropertyGrid : ContentControl
    {
        /// <summary>
        /// The object whose properties are shown.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectProperty =
            DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
                                        new PropertyMetadata(null, OnSelectedObjectChanged));

        private readonly Grid _rows = new Grid();
        private readonly List<Action> _refreshers = new List<Action>();
        private List<string> _shown = new List<string>();

        /// <summary>
        /// An empty grid.
        /// </summary>
        public PropertyGrid()
        {
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Content = new ScrollViewer { Content = _rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>
        /// Raised after a property was changed in the grid.
        /// </summary>
        public event PropertyValueChangedEventHandler PropertyValueChanged;

        /// <summary>
        /// The object whose properties are shown.
        /// </summary>
        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PropertyGrid grid = (PropertyGrid)d;
            if (e.OldValue is INotifyPropertyChanged oldObject)
            {
                oldObject.PropertyChanged -= grid.ObjectPropertyChanged;
            }
            if (e.NewValue is INotifyPropertyChanged newObject)
            {
                newObject.PropertyChanged += grid.ObjectPropertyChanged;
            }
            // Laid out after the current event, which may come from an editor of the old object.
            grid.Dispatcher.BeginInvoke(new Action(grid.Build));
        }

        private void ObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(Refresh));
        }

        private void Refresh()
        {
            if (SelectedObject == null || !Browsable(SelectedObject).Select(p => p.Name).SequenceEqual(_shown))
            {
                Build();
                return;
            }
            foreach (Action refresh in _refreshers)
            {
                refresh();
            }
        }

        private static List<PropertyDescriptor> Browsable(object selected)
        {
            Type type = selected.GetType();
            Dictionary<string, int> order = new Dictionary<string, int>();
            foreach (CategoryOrderAttribute attribute in type.GetCustomAttributes(typeof(CategoryOrderAttribute), true))
            {
                order[attribute.Name] = attribute.Order;
            }
            return TypeDescriptor.GetProperties(type).Cast<PropertyDescriptor>()
                                 .Where(p => p.IsBrowsable)
                                 .OrderBy(p => order.TryGetValue(p.Category, out int place) ? place : int.MaxValue)
                                 .ThenBy(p => p.Category)
                                 .ThenBy(p => p.DisplayName)
                                 .ToList();
        }

        private void Build()
        {
            _rows.Children.Clear();
            _rows.RowDefinitions.Clear();
            _refreshers.Clear();
            _shown = new List<string>();

            object selected = SelectedObject;
            if (selected == null)
            {
                return;
            }

            string category = null;
            foreach (PropertyDescriptor property in Browsable(selected))
            {
                if (property.Category != category)
                {
                    category = property.Category;
                    TextBlock header = new TextBlock { Text = category, FontWeight = FontWeights.Bold, Margin = new Thickness(2, 6, 2, 2) };
                    Grid.SetColumnSpan(header, 2);
                    AddRow(header, null);
                }
                TextBlock label = new TextBlock { Text = property.DisplayName, Margin = new Thickness(12, 2, 6, 2), VerticalAlignment = VerticalAlignment.Center };
                if (!string.IsNullOrEmpty(property.Description))
                {
                    label.ToolTip = property.Description;
                }
                AddRow(label, CreateEditor(selected, property));
                _shown.Add(property.Name);
            }
        }

        private void AddRow(FrameworkElement left, FrameworkElement right)
        {
            int row = _rows.RowDefinitions.Count;
            _rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(left, row);
            _rows.Children.Add(left);
            if (right != null)
            {
                right.Margin = new Thickness(2);
                Grid.SetRow(right, row);
                Grid.SetColumn(right, 1);
                _rows.Children.Add(right);
            }
        }

        private FrameworkElement CreateEditor(object selected, PropertyDescriptor property)
        {
            ItemsSourceAttribute itemsSource = property.Attributes[typeof(ItemsSourceAttribute)] as ItemsSourceAttribute;
            if (itemsSource != null || property.PropertyType.IsEnum)
            {
                ComboBox box = new ComboBox { DisplayMemberPath = nameof(Item.DisplayName), SelectedValuePath = nameof(Item.Value), IsEnabled = !property.IsReadOnly };
                box.ItemsSource = itemsSource != null
                                      ? ((IItemsSource)Activator.CreateInstance(itemsSource.Type)).GetValues()
                                      : Enum.GetValues(property.PropertyType).Cast<object>().Select(v => new Item { Value = v, DisplayName = v.ToString() }).ToList();
                Action refresh = () => box.SelectedValue = property.GetValue(selected);
                refresh();
                box.SelectionChanged += (s, e) =>
                {
                    if (box.SelectedValue != null)
                    {
                        Commit(selected, property, box.SelectedValue);
                    }
                };
                _refreshers.Add(refresh);
                return box;
            }

            if (property.PropertyType == typeof(bool))
            {
                CheckBox check = new CheckBox { IsEnabled = !property.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
                Action refresh = () => check.IsChecked = (bool)property.GetValue(selected);
                refresh();
                check.Checked += (s, e) => Commit(selected, property, true);
                check.Unchecked += (s, e) => Commit(selected, property, false);
                _refreshers.Add(refresh);
                return check;
            }

            TextBox text = new TextBox { IsReadOnly = property.IsReadOnly };
            Action show = () => text.Text = property.Converter.ConvertToString(null, CultureInfo.CurrentCulture, property.GetValue(selected));
            show();
            Action commitText = () =>
            {
                if (text.IsReadOnly)
                {
                    return;
                }
                try
                {
                    Commit(selected, property, property.Converter.ConvertFromString(null, CultureInfo.CurrentCulture, text.Text));
                }
                catch (Exception)
                {
                    // Not a value of the property's type: show the value it keeps.
                    show();
                }
            };
            text.LostFocus += (s, e) => commitText();
            text.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    commitText();
                }
            };
            _refreshers.Add(() =>
            {
                if (!text.IsKeyboardFocusWithin)
                {
                    show();
                }
            });
            return text;
        }

        private void Commit(object selected, PropertyDescriptor property, object newValue)
        {
            object oldValue = property.GetValue(selected);
            if (Equals(oldValue, newValue))
            {
                return;
            }
            property.SetValue(selected, newValue);
            PropertyValueChanged?.Invoke(this, new PropertyValueChangedEventArgs(oldValue, newValue));
        }
    }
}
