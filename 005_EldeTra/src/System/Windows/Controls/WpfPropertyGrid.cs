/*
 * Setting SelectedObject replaces Content with a view built anew for that object. CreateView reads
 * the object's property descriptors, keeps the browsable ones and groups them by category, sorted
 * by category name. Each category becomes a bold heading above a two-column grid: an auto-width
 * name column and an editor column that takes the remaining width. CreateEditor picks the editor
 * for each property by its type and binds it to the object by property name.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace System.Windows.Controls
{
    /// <summary>
    /// Shows the browsable properties of SelectedObject by category, each with its display name and
    /// an editor bound to it: a check box for a bool, a list for an enum, a text box otherwise
    /// (read-only properties read-only). A value is written back when the editor loses focus.
    /// </summary>
    public class WpfPropertyGrid : ContentControl
    {
        private object _selectedObject;

        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            set
            {
                _selectedObject = value;
                // Every assignment rebuilds the whole view, even when the same object is set
                // again, and null leaves the control empty.
                Content = value == null ? null : CreateView(value);
            }
        }

        private static UIElement CreateView(object selectedObject)
        {
            StackPanel categories = new StackPanel();
            // TypeDescriptor is used rather than plain reflection, so properties that a type
            // descriptor adds or hides are respected.
            var properties = TypeDescriptor.GetProperties(selectedObject).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable);
            foreach (var category in properties.GroupBy(p => p.Category).OrderBy(g => g.Key))
            {
                categories.Children.Add(new TextBlock() { Text = category.Key, FontWeight = FontWeights.Bold, Margin = new Thickness(2, 6, 2, 2) });
                Grid grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                foreach (PropertyDescriptor property in category.OrderBy(p => p.DisplayName))
                {
                    // The row is added before the name and editor are placed, so Count - 1 is the
                    // new row's index; the third property of a category gives Count 3 and
                    // therefore row 2.
                    grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    TextBlock name = new TextBlock() { Text = property.DisplayName, ToolTip = property.Description, Margin = new Thickness(2) };
                    Grid.SetRow(name, grid.RowDefinitions.Count - 1);
                    grid.Children.Add(name);
                    FrameworkElement editor = CreateEditor(selectedObject, property);
                    editor.Margin = new Thickness(2);
                    Grid.SetRow(editor, grid.RowDefinitions.Count - 1);
                    Grid.SetColumn(editor, 1);
                    grid.Children.Add(editor);
                }
                categories.Children.Add(grid);
            }
            return new ScrollViewer() { Content = categories, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private static FrameworkElement CreateEditor(object selectedObject, PropertyDescriptor property)
        {
            // Source is set explicitly, so the binding does not depend on DataContext. Read-only
            // properties bind one way and are never written. Other edits reach the object only
            // when the editor loses focus.
            Binding binding = new Binding(property.Name)
            {
                Source = selectedObject,
                Mode = property.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
            };
            // Only an exact bool gets a check box; a bool? is neither bool nor an enum and falls
            // through to a text box.
            if (property.PropertyType == typeof(bool))
            {
                CheckBox checkBox = new CheckBox() { IsEnabled = !property.IsReadOnly };
                checkBox.SetBinding(Primitives.ToggleButton.IsCheckedProperty, binding);
                return checkBox;
            }
            if (property.PropertyType.IsEnum)
            {
                // The items are the enum's defined values. A value that is not one of them, such
                // as a combination of flags, matches no item, so nothing is selected.
                ComboBox comboBox = new ComboBox() { ItemsSource = Enum.GetValues(property.PropertyType), IsEnabled = !property.IsReadOnly };
                comboBox.SetBinding(Primitives.Selector.SelectedItemProperty, binding);
                return comboBox;
            }
            // Any other type is shown and edited as text through the binding's default conversion.
            TextBox textBox = new TextBox() { IsReadOnly = property.IsReadOnly };
            textBox.SetBinding(TextBox.TextProperty, binding);
            return textBox;
        }
    }
}
