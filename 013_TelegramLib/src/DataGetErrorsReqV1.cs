/*
 * Requests the error list. It declares nothing beyond the fixed subtype, so both constructors
 * leave the object empty, and ToSimpleProtocol returns only the not-supported marker.
 */
#region
using Newtonsoft.Json;
using TelegramLib.Payload.Data;
#endregion

namespace TelegramLib
{
	public class DataGetErrorsReqV1 : DataBase, IDataGetSetParameter
	{

        #region Parameters

		public override string Subtype { get; } = nameof(DataGetErrorsReqV1);

        #endregion

        // Constructors
        #region Constructors

		public DataGetErrorsReqV1()
		{

		}

		public DataGetErrorsReqV1(DataGetErrorsReqV1 origin)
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
