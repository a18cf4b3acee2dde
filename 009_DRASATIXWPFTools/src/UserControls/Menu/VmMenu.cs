/*
 * Holds the view models of a menu's expanders; replacing the whole collection raises a change for
 * ViewModels, while adding or removing items is reported by the collection itself.
 */
using System.Collections.ObjectModel;
using DRASATIX.WPF.Tools.Command;

namespace DRASATIX.WPF.Tools.UserControls.Menu
{
    /// <summary>
    /// A menu: the view models of its expanders.
    /// </summary>
    public class VmMenu : ObservableClass
    {
        private ObservableCollection<VmMenuBase> _viewModels = new ObservableCollection<VmMenuBase>();

        public ObservableCollection<VmMenuBase> ViewModels
        {
            get => _viewModels;
            set
            {
                _viewModels = value;
                RaisePropertyChanged(nameof(ViewModels));
            }
        }
    }
}
