/*
 * Describes the instrument that owns a channel, holding its reader, instrument key, label,
 * company, IDN and serial as properties that raise PropertyChanged. The public constructor reads
 * all of these once from the reader's ConcreteComm and its Communication object, so the reader,
 * ConcreteComm and Communication must be non-null. Channels combine these values: Company,
 * InstrumentKey and Serial go into a channel's UniqueId, and Idn and Serial prefix its
 * FullDescription.
 */
using DRASATIX.WPF.Tools.Command;
using NLog;
using EldeTra.instruments;
using EldeTra.Core;

namespace EldeTra.MVVM.Basic
{
    public class OwnerInfo : ObservableClass
    {  // Klasse beschreibt den Besitzer eines Messkanals
        private MBasicInstrumentReader _reader;
        private InstrumentCommunications.KeyE _instrumentKey;
        /// <summary>
        /// The four strings start as "N/A", which is what an instance built by the private default
        /// constructor keeps.
        /// </summary>
        private string _label = "N/A";
        private string _company = "N/A";
        private string _idn = "N/A";
        private string _serial = "N/A";

        /// <summary>
        /// Default constructor
        /// </summary>
        private OwnerInfo()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="reader"></param>
        public OwnerInfo(MBasicInstrumentReader reader)
        {
            // Values are read here once; if the reader's communication data changes later, this
            // object keeps the old values until its properties are set again.
            Company = reader.ConcreteComm.Communication.Company;
            yLabel = reader.ConcreteComm.LabelExt;
            Idn = reader.ConcreteComm.Communication.IdnConfirm;
            Serial = reader.ConcreteComm.Serial;

            Reader = reader;

            // The instrument key comes from the same Communication object as Company and Idn,
            // while label and serial come straight from ConcreteComm.
            InstrumentKey = reader.ConcreteComm.Communication.Key;
        }



        /// <summary>
        /// Channel reader
        /// </summary>
        public MBasicInstrumentReader Reader
        {
            get
            {
                return _reader;
            }

            set
            {
                _reader = value;
                RaisePropertyChanged("Reader");
            }
        }

        /// <summary>
        /// Instrument key
        /// </summary>
        public InstrumentCommunications.KeyE InstrumentKey
        {
            get
            {
                return _instrumentKey;
            }

            set
            {
                _instrumentKey = value;
                RaisePropertyChanged("InstrumentKey");
            }
        }


        /// <summary>
        /// Name of the instrument
        /// </summary>
        public string yLabel
        {
            get
            {
                return _label;
            }

            set
            {
                _label = value;
                RaisePropertyChanged("Label");
            }
        }


        /// <summary>
        /// Company of the instrument
        /// </summary>
        public string Company
        {
            get
            {
                return _company;
            }

            set
            {
                _company = value;
                RaisePropertyChanged("Company");
            }
        }


        /// <summary>
        /// IDN of the instrument
        /// </summary>
        public string Idn
        {
            get
            {
                return _idn;
            }

            set
            {
                _idn = value;
                RaisePropertyChanged("Idn");
            }
        }


        /// <summary>
        /// Serial number of the instrument
        /// </summary>
        public string Serial
        {
            get
            {
                return _serial;
            }

            set
            {
                _serial = value;
                RaisePropertyChanged("Serial");
            }
        }               
    }
}
