/*
 * Declares bit-flag enums for how and where something is implicitly used, and their members
 * combine with bitwise OR.
 */
using System;

namespace XceedPropertyGrid_Binding.Annotations {
    [Flags]
    public enum ImplicitUseKindFlags {
        /// <summary>
        /// Default refers to members declared after it, which C# allows, and gives 1|2|4 = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    public enum ImplicitUseTargetFlags {
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
