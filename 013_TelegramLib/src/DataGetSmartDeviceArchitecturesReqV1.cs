/*
 * Requests the list of smart device architectures. It declares nothing beyond the fixed subtype,
 * so both constructors produce an empty request, and its plain-text form is only the not-supported
 * marker.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetSmartDeviceArchitecturesReqV1 : DataBase, IDataGetSetParameter
	{

        #region Parameters

		public override string Subtype { get; } = nameof(DataGetSmartDeviceArchitecturesReqV1);

        #endregion

        // Constructors
        #region Constructors

		public DataGetSmartDeviceArchitecturesReqV1()
		{

		}

		public DataGetSmartDeviceArchitecturesReqV1(DataGetSmartDeviceArchitecturesReqV1 origin)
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
