using System.Activities.Presentation.PropertyEditing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// Property grid editor of a path: the path as text, and a button that opens a dialog to pick
    /// it. The picked path replaces the value; cancelling keeps it.
    /// </summary>
    public abstract class BrowserEditorBase : DialogPropertyValueEditor
    {
        protected BrowserEditorBase()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(EditModeSwitchButton));
            button.SetValue(DockPanel.DockProperty, Dock.Right);
            panel.AppendChild(button);
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new Binding("StringValue") { Mode = BindingMode.TwoWay });
            panel.AppendChild(text);
            InlineEditorTemplate = new DataTemplate() { VisualTree = panel };
        }

        public override void ShowDialog(PropertyValue propertyValue, IInputElement commandSource)
        {
            string path = propertyValue.StringValue;
            if (Browse(ref path))
            {
                propertyValue.StringValue = path;
            }
        }

        /// <summary>
        /// Shows the dialog starting at path; true and the picked path when confirmed.
        /// </summary>
        protected abstract bool Browse(ref string path);
    }

    /// <summary>
    /// Picks a folder.
    /// </summary>
    public class FolderBrowserEditor : BrowserEditorBase
    {
        protected override bool Browse(ref string path)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog() { SelectedPath = path };
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            path = dialog.SelectedPath;
            return true;
        }
    }

    /// <summary>
    /// Picks a file.
    /// </summary>
    public class FileBrowserEditor : BrowserEditorBase
    {
        protected override bool Browse(ref string path)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog() { FileName = path };
            if (dialog.ShowDialog() != true)
            {
                return false;
            }
            path = dialog.FileName;
            return true;
        }
    }
}
