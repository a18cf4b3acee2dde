/*
 * Fixes the identity of one instrument type by overriding the base Key and IdnConfirm properties
 * with KeyE.MBWG1P and "G1P".
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;


using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using EldeTra;
using EldeTra.Properties;


using NLog;


using ListViewItem = System.Windows.Controls.ListViewItem;
using NMath = System.Math;
using static System.Math;

namespace EldeTra.instruments
{
    public partial class InstrumentCommunications
    {
        #region InstrumentG1P
        private partial class InstrumentG1P : InstrumentBase
        {
            #region IInstrumentConfig properties

            /// <summary>
            /// These initializers run before the constructor body, so both values are set once an
            /// instance exists; the protected setters still allow reassignment from subclasses.
            /// </summary>
            public override KeyE Key { get; protected set; } = KeyE.MBWG1P;
            public override string IdnConfirm { get; protected set; } = "G1P";

            #endregion IInstrumentConfig properties
            public InstrumentG1P()
            {



            }
        }
    }
    #endregion InstrumentG1P

}
