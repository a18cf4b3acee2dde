/*
 * View model for a units menu entry: it wraps an MMenuUnits and raises a "Model" change
 * notification whenever the model is replaced.
 */
using DRASATIX.WPF.Tools.UserControls.MViewModel;

namespace DRASATIX.WPF.Tools.UserControls.Menu.Expanders
{
	public class VmMenuUnits : VmMenuBase
	{
        public MMenuUnits Model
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
        /// <summary>
        /// The parameterless constructor keeps this default, so Model starts non-null.
        /// </summary>
        public MMenuUnits _model = new MMenuUnits();

        public VmMenuUnits()
            : base(false)
        {
        }


        public VmMenuUnits(MMenuUnits model)
            : base(true)
        {
			Model = model;
			IsVisible = true;
        }
	}
}
