/*
 * Requests the list of smart devices. It declares nothing beyond the fixed subtype, so both
 * constructors give an empty request, and the plain-text form is only the not-supported marker.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetSmartDevicesReqV1 : DataBase, IDataGetSetParameter
	{

        #region Parameters

		public override string Subtype { get; } = nameof(DataGetSmartDevicesReqV1);

        #endregion

        // Constructors
        #region Constructors

		public DataGetSmartDevicesReqV1()
		{

		}

		public DataGetSmartDevicesReqV1(DataGetSmartDevicesReqV1 origin)
		{

		}
        
		#endregion

        // Methods
        #region Methods
        public virtual string ToSimpleProtocol()
        {
            return $@"*** NOT SUPPORTED ***";
        }
		#endregion

	}
}
