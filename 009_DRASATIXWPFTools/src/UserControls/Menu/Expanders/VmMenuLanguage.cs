/*
 * View model for a language menu entry: it wraps an MMenuLanguage and raises a "Model" change
 * notification each time the model is replaced.
 */
using DRASATIX.WPF.Tools.UserControls.MViewModel;

namespace DRASATIX.WPF.Tools.UserControls.Menu.Expanders
{
	public class VmMenuLanguage : VmMenuBase
	{
        public MMenuLanguage Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
                OnPropertyChanged("Model");
            }
        }
        public MMenuLanguage _model = new MMenuLanguage();

        public VmMenuLanguage()
            : base(false)
        {
        }


        /// <summary>
        /// Passes true to the base and marks the entry visible; a null argument leaves Model null.
        /// </summary>
        public VmMenuLanguage(MMenuLanguage model)
            : base(true)
        {
			Model = model;
			IsVisible = true;
        }
	}
}
