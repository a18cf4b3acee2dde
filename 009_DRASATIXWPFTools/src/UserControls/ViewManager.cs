using System.Collections.Generic;
using System.Windows;

namespace DRASATIX.WPF.Tools.UserControls
{
    /// <summary>
    /// Registry of the application's views by name, so any part can find e.g. the main window.
    /// </summary>
    public class ViewManager
    {
        /// <summary>
        /// A registered view.
        /// </summary>
        public class ViewData
        {
            public string Name { get; set; }

            public string Description { get; set; }

            public Window GuiElement { get; set; }
        }

        private readonly object _lockObj = new object();
        private readonly Dictionary<string, ViewData> _views = new Dictionary<string, ViewData>();

        public static ViewManager Instance { get; } = new ViewManager();

        private ViewManager()
        {
        }

        /// <summary>
        /// A view with the same name replaces the earlier one.
        /// </summary>
        public void AddView(ViewData view)
        {
            lock (_lockObj)
            {
                _views[view.Name] = view;
            }
        }

        /// <summary>
        /// The view registered under name, or null.
        /// </summary>
        public ViewData GetView(string name)
        {
            lock (_lockObj)
            {
                return _views.TryGetValue(name, out ViewData view) ? view : null;
            }
        }
    }
}
