/*
 * Abstract base for virtual readers: each keeps a settings model of named input-channel slots and
 * named constants, which derived constructors fill after this constructor has run. When a main
 * window exists, a configuration view is placed in section 3 of the instrument view. Calculations
 * later look up the user's choices by title through GetChannel and GetConstant.
 */
using System.Linq;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
    public abstract class MVirtualBaseReaderWithProfiler : MBasicInstrumentReaderWithProfiler, IVirtualReader
    {
        public MVirtualBaseSettings Model { get; set; }
        
        protected MVirtualBaseReaderWithProfiler(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, bool useNewProfiler = false, bool todoCleanSolution_WorkaroundForHGx01 = false)
            : base(iosp, data, debugMode, useNewProfiler, todoCleanSolution_WorkaroundForHGx01)
        {
            // Must be created before AddViews runs and before derived constructors call
            // AddChannel, since both use Model.
            Model = new MVirtualBaseSettings();
            // The settings view exists only where the program's main window is.
            if (EldeTra.Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentConfigurationView(UC, this)); //definition imports View
        }

        //entries
        protected void AddChannel(CategoryE category, string title = null, MBasicInstrumentChannel selectedKey = null)
        {
            // Slots start with no list of choices; the settings dialog builds that list from the
            // slot's category when it opens.
            Model.AddChannel(null, title, category, selectedKey);
        }

        protected void AddConstantChannel(string title = null, string unit = "", double value = 0)
        {
            Model.AddChannel(title, unit, value);
        }

        public MBasicInstrumentChannel GetChannel(string title)
        {
            // The first slot whose title is exactly equal wins; the result is null when no slot
            // matches or no channel has been chosen yet.
            var v = Model.SelectedChannels.FirstOrDefault(c => c.Title == title);
            if (v == null) { return null; }

            return v.Channel;
        }

        public double? GetConstant(string title)
        {
            var v = Model.Constants.FirstOrDefault(c => c.Title == title);
            // A constant that was added but never edited returns its initial value, 0 unless one
            // was given; null means no constant has that title.
            if (v != null) { return v.Value; }

            return null;
        }

        protected override void DoAdditionalWork()
        {
            
        }
    }
}
