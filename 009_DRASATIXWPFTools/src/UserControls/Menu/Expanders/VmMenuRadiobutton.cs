/*
 * View model for a radio-button menu entry whose choices are an enum or string type T. It exposes
 * the model's EnumInfo and a binding path to the model's selected value.
 */
using System;
using System.Collections.Generic;
using DRASATIX.WPF.Tools.UserControls.MViewModel;

namespace DRASATIX.WPF.Tools.UserControls.Menu.Expanders
{
	public class VmMenuRadiobutton<T> : VmMenuBase, IVmMenuRadiobutton
	{
		public MMenuRadiobutton<T> _model;
		public Dictionary<Object, string> EnumInfo
		{
			get
			{
				// EnumInfo is null while no model is set, as after the parameterless constructor.
				if (_model == null)
					return null;
				return _model.EnumInfo;
			}
		}
		public string GetPropertyPath()
		{
			// The path is relative to this view model, so a binding reaches SelectedValue through
			// the Model property.
			return string.Format("Model.SelectedValue");
		}
		public MMenuRadiobutton<T> Model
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
		public VmMenuRadiobutton()
			: base(false)
		{
			Initialize(null);
		}
		public VmMenuRadiobutton(MMenuRadiobutton<T> model)
			: base(true)
		{
			Initialize(model);
		}
		public void Initialize(MMenuRadiobutton<T> model)
		{
			// Both constructors come here, so a T such as int throws before any model is stored.
			if (!(typeof(T).IsEnum) && (typeof(T) != typeof(string)) && (typeof(T) != typeof(string)))
			{
				throw new ArgumentException("MMenuRadiobutton.Initialize: T must be an enumerated or string type");
			}
			Model = model;
		}
	}
}
