/*
 * Extends ErrorsSelrero with profile-specific error codes. When the stored integer code matches a
 * member of ErrProfile, ErrorCode reports it as that member; otherwise it falls back to the base
 * class's enum.
 */
using System;
using AlsaRel;

namespace zaldaVia
{
    [Serializable] // Только для профиля
    public class ErrorsProf : ErrorsSelrero
    {
		public enum ErrProfile
		{
			OK = 0,
			Overflow = 18, // OVERFLOW	Overflow
			Underflow = 19, // UNDERFLOW	Underflow
			Range = 20, // RANGE	Range
			Status = 21, // STATUS	Sensor status
			Psw = 22, // PSW	Password protection
			NoPreCal = 23, // NO_PRECAL	Sensor pre-calibration required
			WRN_ranCorr = 128
		}

		public override System.Enum ErrorCode
		{
			get 
			{
                // For example, integer 22 is read back as ErrProfile.Psw, while a value not
                // defined in ErrProfile, such as 5, is returned as base.ErrorCode gives it.
                return (Enum.IsDefined(typeof(ErrProfile), ErrorCodeAsInt) ? (ErrProfile)ErrorCodeAsInt : base.ErrorCode);
			}
            protected set
            {
                base.ErrorCode = value;
            }
		}

        public bool IsWRN_ranCorr 
        {
            get { return ErrorCodeAsInt == (int)ErrProfile.WRN_ranCorr; }
        }

        public bool IsPswError 
        {
            get { return ErrorCodeAsInt == (int)ErrProfile.Psw; }
        }

        public ErrorsProf()
            : base()
        {
        }

        public ErrorsProf(System.Enum ErrorCode)
			: base(ErrorCode)
		{
		}

        /// <summary>
        /// Copies both the code and LastObjectInfo from any ErrorsSelrero, so the profile view
        /// applies to it.
        /// </summary>
        public ErrorsProf(ErrorsSelrero errorsNovax)
        {
            ErrorCode = errorsNovax.ErrorCode;
            LastObjectInfo = errorsNovax.LastObjectInfo;
        }
	}	
}
