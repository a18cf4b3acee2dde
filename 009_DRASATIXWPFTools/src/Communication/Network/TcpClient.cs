/*
 * Adapts an AsynchronousClient to the ICommunication interface for plain text exchange. Real work
 * happens only in ConnectSync, Disconnect, Send and the two WriteAndRead variants. Connect and the
 * telegram, looping and validation overrides throw, and Lock and Unlock return true without
 * locking. Replies are read by repeated short ReceiveSync calls checked against a deadline. The
 * numeric WriteAndRead lowers the client's ReceiveTimeout and restores it on its normal return and
 * before its own throw.
 */
using DRASATIX.WPF.Tools.Communication.Network.SockProto;
using DRASATIX.WPF.Tools.Environment;
using NLog;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using TelegramLib;

namespace DRASATIX.WPF.Tools.Communication.Network
{
   //---------------------------------------------------//

   public class TcpClient : ICommunication
   {
      /// <summary>
      /// _client is created in the constructor and holds the connection. The base label stays
      /// "Undefined" because no address is known at construction.
      /// </summary>
      private AsynchronousClient _client;

      /// <summary>
      /// Doubles passed to Send are formatted with this culture. The en-US default uses a period,
      /// so 3.5 is sent as "3.5" even where the system culture would write "3,5".
      /// </summary>
      public CultureInfo InstrumentCulture { get; set; } = CultureInfo.CreateSpecificCulture( "en-US" );

      //---------------------------------------------------//
      // Accessors
      //---------------------------------------------------//
      public override string Label { get => $"TCP {IPAddress.Parse(((IPEndPoint)_client.Client.RemoteEndPoint).Address.ToString())}:{((IPEndPoint)_client.Client.RemoteEndPoint).Port.ToString()}"; }

      //---------------------------------------------------//
      // Interface overrides; not implemented


      //---------------------------------------------------//
      public override bool Lock(string lockOwner)
      {
         // No locking takes place, and callers always get true.
         return true;
      }

      //---------------------------------------------------//
      public override void SetEncoding(System.Text.Encoding encoding)
      {
      }

      //---------------------------------------------------//
      public override bool Unlock(string lockOwner)
      {
         return true;
      }

      //---------------------------------------------------//
      public override bool Connect(bool logOutput = true)
      {
         // Connecting is done through ConnectSync, which takes address and port directly.
         throw new Exception("Not implemented");
      }

      //---------------------------------------------------//
      public override bool Disconnect(bool logOutput = true)
      {
         // Delegates to the parameterless Disconnect; logOutput has no effect.
         return Disconnect();
      }

      //---------------------------------------------------//
      public override bool SendRequest(string request, ref string response, int receiveTimeout = 2000, bool logOutput = true, int logMaxLength = 600)
      {
         throw new Exception("Not implemented");
      }

      //---------------------------------------------------//
      public override Telegram SendRequest(Telegram request, CallbackProgress eventCallback = null, int timeoutInMs = -1)
      {
         throw new Exception("Not implemented");
      }

      //---------------------------------------------------//
      public override bool SendRequestLooping(Telegram request, CallbackLooping loopingCallback = null, int timeoutInMs = -1, Func<bool> IsCancelled = null)
      {
         throw new Exception("Not implemented");
      }

      //---------------------------------------------------//
      public override System.Collections.Generic.List<Telegram> SendRequestMultipleResponses(Telegram request, int waitInMs, Action<Telegram> eventCallback = null)
      {
         throw new Exception("Not implemented");
      }

      //---------------------------------------------------//
      // Constructors
      //---------------------------------------------------//
      public TcpClient() : base( "Undefined" )
      {
         _client = new AsynchronousClient();
      }

      //---------------------------------------------------//
      public bool ConnectSync( string ipAddr, int port, int timeoutInMs = 500 )
      {
         // After a successful connect, DontFragment is cleared and the call waits one second
         // before returning. A failed connect returns false at once.
         bool success = _client.ConnectSync( ipAddr, port, timeoutInMs );
         if(success)
         {
            _client.DontFragment = false;
            System.Threading.Thread.Sleep( 1000 );
         }
         return success;
      }

      //---------------------------------------------------//
      public bool Disconnect()
      {
         return _client.Disconnect();
      }

      //---------------------------------------------------//
      public override void Send(object parameter, string termination = "")
      {
         // The object becomes the single parameter of the formatting overload, so a double also
         // gets InstrumentCulture.
         Send("{0}", termination, parameter);
      }

      //---------------------------------------------------//
      public void Send(string requestFormat, string termination, params object[] list)
      {
         try
         {
            // Every parameter is turned into a string first, so string.Format sees only strings
            // and ignores format specifiers. For example, "{0:F2}" with 3.14159 sends "3.14159".
            int nPrm = list.Length;
            object[] parameters = new object[ nPrm ];
            for(int i = 0; i < nPrm; i++)
            {
               object val = list[ i ];
               // A null parameter throws here, and the catch below passes the error on to the
               // caller.
               string str = val.ToString();
               // Only double gets InstrumentCulture; other values such as float or decimal use
               // ToString with the current culture.
               if(val is double) str = ((double)val).ToString( InstrumentCulture );
               parameters[ i ] = str;
            }
            string request = string.Format( requestFormat, parameters );
            // SendSync is given 500 ms. A false result and any other error both surface as one
            // exception whose message starts with "TCP Send exception:", with the original kept as
            // inner exception.
            if(_client.SendSync( request + termination, 500 ) == false) throw new Exception( "Send failed" );
         }
         catch(Exception ex)
         {
            throw new Exception( $"TCP Send exception: {ex.Message}", ex );
         }
      }

      //---------------------------------------------------//
      public override string WriteAndRead( string request, int numOfChars, int maxWriteReadDelayInMs = 1000, LockableSerialPort.ExceptionHandlingE exceptionHandling = LockableSerialPort.ExceptionHandlingE.ThrowException, bool avoidDiscardBuffer = false )
      {
         // Old input is discarded before sending, and the send's result is not checked.
         _client.DiscardBuffer();
         _client.SendSync( request, 500 );

         // ReceiveTimeout is lowered to 100 ms for the polling below and restored at the end and
         // before the exception.
         int receiveTimeoutNew = 100;
         int receiveTimeout = _client.ReceiveTimeout;
         _client.ReceiveTimeout = receiveTimeoutNew;
         string ret = "";

         DateTime dateTimeMaxRead = DateTime.Now.AddMilliseconds( maxWriteReadDelayInMs );
         while(ret.Length < numOfChars)
         {
            // Each call asks only for the characters still missing; with numOfChars 10 and 4
            // received, it asks for 6.
            _client.ReceiveSync( out string temp, numOfChars - ret.Length, receiveTimeoutNew );
            ret += temp;
            // The deadline is checked right after each receive and before the length, so a reply
            // completed after maxWriteReadDelayInMs still takes the exceptionHandling path.
            if(DateTime.Now > dateTimeMaxRead)
            {
               switch(exceptionHandling)
               {
                  case LockableSerialPort.ExceptionHandlingE.ThrowException:
                     _client.ReceiveTimeout = receiveTimeout;
                     throw new Exception( $"TCP WriteAndRead exception: Receive timeout reached!" );
                  case LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty:
                     ret = string.Empty;
                     break;
                  case LockableSerialPort.ExceptionHandlingE.ReturnNegativeInt:
                     ret = "-999";
                     break;
                  case LockableSerialPort.ExceptionHandlingE.ReturnNegativeDouble:
                     ret = "-999.999";
                     break;
                  case LockableSerialPort.ExceptionHandlingE.ReturnNullString:
                     ret = null;
                     break;
                  // Any other mode keeps the partial text received so far.
                  default:
                     break;
               }
               break;
            }
         }

         _client.ReceiveTimeout = receiveTimeout;
         return ret;
      }

      //---------------------------------------------------//
      public override string WriteAndRead( string request, string requestTermination, string responseTermination, int repetitionsMax, int maxWriteReadDelayInMs = 1000, LockableSerialPort.ExceptionHandlingE exceptionHandling = LockableSerialPort.ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = false )
      {
         _client.DiscardBuffer();
         _client.SendSync( request + requestTermination, 500 );

         string ret = "";

         DateTime dateTimeMaxRead = DateTime.Now.AddMilliseconds( maxWriteReadDelayInMs );
         // The loop stops as soon as the terminator appears anywhere in the text, not only at its
         // end.
         while(ret.Contains( responseTermination ) == false)
         {
            // Each poll waits up to 100 ms.
            _client.ReceiveSync( out string temp, 100 );
            ret += temp;
            if(DateTime.Now > dateTimeMaxRead)
            {
               switch(exceptionHandling)
               {
                  // This overload changes no timeout, so nothing needs restoring before the throw.
                  case LockableSerialPort.ExceptionHandlingE.ThrowException:
                     throw new Exception( $"TCP WriteAndRead exception: Receive timeout reached!" );
                  case LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty:
                     ret = string.Empty;
                     break;
                  case LockableSerialPort.ExceptionHandlingE.ReturnNegativeInt:
                     ret = "-999";
                     break;
                  case LockableSerialPort.ExceptionHandlingE.ReturnNegativeDouble:
                     ret = "-999.999";
                     break;
                  case LockableSerialPort.ExceptionHandlingE.ReturnNullString:
                     ret = null;
                     break;
                  default:
                     break;
               }
               break;
            }
         }

         if(cutTermination == true)
         {
            // Cutting needs the terminator at the very end. A reply with bytes after it is
            // returned unchanged, and a null from ReturnNullString stays null.
            if(ret != null && ret.EndsWith( responseTermination ))
            {
               ret = ret.Substring( 0, ret.Length - responseTermination.Length );
            }
         }
         return ret;
      }

      //---------------------------------------------------//
      public override bool WriteAndValidate(ICommunication.PrioE prio,
                                            string writeCommand, string writeTxTermination,
                                            string readCommand, IExpectedResponse expectedResponse, string readTxTermination, string readRxTermination,
                                            int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
      {
         throw new Exception("Not implemented");
      }
   }
   //---------------------------------------------------//
}
