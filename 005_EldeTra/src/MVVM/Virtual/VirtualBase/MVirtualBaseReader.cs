using EldeTra.MVVM.Basic;
using System.Linq;
using static DRASATIX.WPF.Tools.Physics.Physics;
using System.Windows.Controls;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
    /// <summary>
    /// Abstracte Klasse des virtuellen Devices für echtzeit Simulationen
    /// </summary>
    public abstract class MVirtualBaseReader : MBasicInstrumentReader, IVirtualReader
    {
        public MVirtualBaseSettings Model { get; set; }

        protected MVirtualBaseReader(EldeTra.DataView.ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            Model = new MVirtualBaseSettings();
            // The settings view exists only where the program's main window is.
            if (EldeTra.Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentConfigurationView(UC, this));
        }


        /// <summary>
        /// Adds a channel slot chosen by category; the first argument passed on is always null.
        /// </summary>
        protected void AddChannel(CategoryE category, string title = null, MBasicInstrumentChannel selectedKey = null)
        {
            Model.AddChannel(null, title, category, selectedKey);
        }

        /// <summary>
        /// Adds a named constant; unit defaults to empty and value to 0.0.
        /// </summary>
        protected void AddConstantChannel(string title = null, string unit = "", double value = 0.0)
        {
            Model.AddChannel(title, unit, value);
        }

        /// <summary>
        /// Gibt den der ausgewählten Kanal zu einem Titel zurück
        /// </summary>
        /// <param name="title">Titel</param>
        /// <returns>null wenn ein Titel nicht vorhanden ist</returns>
        public MBasicInstrumentChannel GetChannel(string title)
        {
            // Returns the first match only, so a repeated title hides later entries.
            MVirtualBaseSettings.Selected channel = Model.SelectedChannels.FirstOrDefault(c => c.Title == title);
            if(channel==null)
            {
                return null;
            }
            return channel.Channel;
        }

        /// <summary>
        /// Gibt die Konstantenwert zu einem Titel zurück
        /// </summary>
        /// <param name="title">Titel</param>
        /// <returns>null wenn ein Titel nicht vorhanden ist</returns>
        public double? GetConstant(string title)
        {
            MVirtualBaseSettings.Constant constant = Model.Constants.FirstOrDefault(c => c.Title == title);
            if(constant!=null)
            {
                return constant.Value;
            }
            return null;
        }
        /// <summary>
        /// Nothing is mirrored at the base level.
        /// </summary>
        protected override void DoAdditionalWork()
        {
        }
    }
}
