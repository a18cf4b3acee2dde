/*
 * COM interop declarations for an instrument driver's type library: three enums and two
 * interfaces, each tied to its COM type by a Guid. TypeIdentifier makes them embedded, equivalent
 * types, matched to the library's own by identity rather than by assembly. IAgB29xxMeasurements
 * returns readings as double arrays, chosen by measurement type and channel list. Its get_Item
 * hands out an IAgB29xxMeasurement by name, whose Voltage property leads to a further interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Agilent.AgB29xx.Interop
{
    [Guid("192897C3-7B0D-431D-9862-F12DF439140E")]
    [TypeIdentifier("B592B311-CF69-4CCA-8178-06F58F98A231", "Agilent.AgB29xx.Interop.AgB29xxMeasurementTypeEnum")]
    public enum AgB29xxMeasurementTypeEnum
    {
	    /// <summary>
	    /// Values are implicit from 0 (Current 0, Voltage 1, Resistance 2, All 3); COM passes these
	    /// integers, so the order must match the type library.
	    /// </summary>
	    AgB29xxMeasurementTypeCurrent,
	    AgB29xxMeasurementTypeVoltage,
	    AgB29xxMeasurementTypeResistance,
	    AgB29xxMeasurementTypeAll,

    }

    [Guid("449AF198-EE6D-44A6-AB25-7506DE846428")]
    [TypeIdentifier("B592B311-CF69-4CCA-8178-06F58F98A231", "Agilent.AgB29xx.Interop.AgB29xxOutputLowTerminalStateEnum")]
    public enum AgB29xxOutputLowTerminalStateEnum
    {
	    AgB29xxOutputLowTerminalStateFloat,
	    AgB29xxOutputLowTerminalStateGround,
    }

    [Guid("EEFAF755-9767-4C78-BC60-5E23265E4402")]
    [TypeIdentifier("B592B311-CF69-4CCA-8178-06F58F98A231", "Agilent.AgB29xx.Interop.AgB29xxOutputTypeEnum")]
    public enum AgB29xxOutputTypeEnum
    {
	    AgB29xxOutputTypeCurrent,
	    AgB29xxOutputTypeVoltage,
    }

    /// <summary>
    /// With InterfaceIsIUnknown, calls bind through the vtable, so declaration order fixes each
    /// member's slot; reordering members breaks the calls.
    /// </summary>
    [TypeIdentifier]
    [Guid("F0D0DF88-1AF0-4EF4-9FD8-3FED165C58B2")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgB29xxMeasurements
    {
        /// <summary>
        /// The driver returns a SAFEARRAY of VT_R8, which is marshalled into double[]; ChanList
        /// goes across as a BSTR.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_R8)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        double[] GetResults([In] AgB29xxMeasurementTypeEnum MeasurementType, [In][MarshalAs(UnmanagedType.BStr)] string ChanList);

        /// <summary>
        /// IndexerName renames the indexer's property, so the C# indexer maps to a COM property
        /// called Name.
        /// </summary>
        [IndexerName("Name")]
	    [DispId(1610678282)]
	    string this [[In] int Index]
	    {
            [return: MarshalAs(UnmanagedType.BStr)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// SpecialName marks get_Item as a property accessor, yet it is declared as a method so it
        /// can take a string key.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [return: MarshalAs(UnmanagedType.Interface)]
        IAgB29xxMeasurement get_Item([In][MarshalAs(UnmanagedType.BStr)] string Name);
    }

    [TypeIdentifier]
    [Guid("B04AA5EA-8259-43ED-8A6C-CD69C5B7790D")]
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAgB29xxMeasurement
    {
        [DispId(1610678280)]
        IAgB29xxMeasurementVoltage Voltage
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }
}
