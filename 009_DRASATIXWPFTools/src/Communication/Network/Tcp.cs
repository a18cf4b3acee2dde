/*
 * Talks to a device over one TCP socket. It sends ASCII text and JSON telegrams and reads the
 * replies back. Connect opens the socket that every other call checks first. The private Read and
 * ReadTo helpers do the receiving, and the public write/read, telegram and validation methods are
 * built on them. A telegram request passes through several layers: SendRequest(Telegram) or
 * SendRequestLooping, then SendRequestWithRepetition, WriteAndRead and finally
 * SendRequest(string). Every socket access takes the shared _lockObj from the base class. Because
 * a C# lock is re-entrant, the nested locks these layers take on one thread do not block each
 * other.
 */
using DRASATIX.WPF.Tools.Communication.Network.SockProto;
using DRASATIX.WPF.Tools.Environment;
using NLog;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TelegramLib;

namespace DRASATIX.WPF.Tools.Communication.Network
{
   //---------------------------------------------------//

   public class Tcp : ICommunication
   {
      private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

      //---------------------------------------------------//
      // Members
      //---------------------------------------------------//
      private Socket _socket;
      /// <summary>
      /// _config supplies the address, port, connect timeout and request terminator. _socket stays
      /// null until Connect runs, and every read or write checks it for null and Connected before
      /// use.
      /// </summary>
      private TcpConfig _config;

      //---------------------------------------------------//
      // Accessors
      //---------------------------------------------------//
      public override string Label { get => $"TCP {_config.TcpAddress}:{_config.TcpPort}"; }

      //---------------------------------------------------//
      // Constructors
      //---------------------------------------------------//
      public Tcp( TcpConfig config ) : base( $"{config.TcpAddress}:{config.TcpPort}" )
      {
         _config = config;
      }

      //---------------------------------------------------//
      public static IPAddress GetLocalIPAddress( AddressFamily addressFamily = AddressFamily.InterNetwork )
      {
         // Takes the first address of the requested family from the local host's DNS entry and
         // throws if there is none.
         foreach(IPAddress ip in Dns.GetHostEntry( Dns.GetHostName() ).AddressList)
         {
            if(ip.AddressFamily == addressFamily)
            {
               return ip;
            }
         }
         throw new Exception( "No network adapters with an IPv4 address in the system!" );
      }

      //---------------------------------------------------//
      public static List<IPAddress> GetLocalIPAddresses( AddressFamily addressFamily = AddressFamily.InterNetwork )
      {
         // Collects every address of the family, so a host with none of them gives an empty list
         // instead of an exception.
         List<IPAddress> ret = new List<IPAddress>();
         foreach(IPAddress ip in Dns.GetHostEntry( Dns.GetHostName() ).AddressList)
         {
            if(ip.AddressFamily == addressFamily)
            {
               ret.Add( ip );
            }
         }
         return ret;
      }

      //---------------------------------------------------//
      public override bool Connect( bool logOutput = false )
      {
         // Any exception ends in the false at the end without logging. For example,
         // IPAddress.Parse throws when the address is a host name rather than an address literal.
         try
         {
            IPEndPoint endPoint = new IPEndPoint( IPAddress.Parse( _config.TcpAddress ), _config.TcpPort );

            // The socket family follows the parsed address, so an IPv6 literal gives an IPv6
            // socket.
            _socket = new Socket( endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp );
            // ConnectTimeoutInMs becomes the connect timeout; for example, 2000 gives a TimeSpan
            // of two seconds.
            _socket.Connect( _config.TcpAddress, _config.TcpPort, new TimeSpan( 0, 0, 0, 0, _config.ConnectTimeoutInMs ) );
            if(logOutput)
            {
               if(_socket.Connected)
               {
                  ConsoleExt.Success( "Connected" );
               }
               else
               {
                  ConsoleExt.Error( "Could not connect!" );
               }
            }
            return _socket.Connected;
         }
         catch(Exception ex)
         {
         }
         return false;
      }

      //---------------------------------------------------//
      public override bool Disconnect( bool logOutput = false )
      {
         // Close runs only on a connected socket, and the result is true in every case. _socket
         // keeps its reference until a later Connect replaces it.
         if(_socket != null && _socket.Connected)
         {
            _socket.Close();
         }
         if(logOutput)
         {
            ConsoleExt.Success( "Socket closed" );
         }
         return true;
      }

      //---------------------------------------------------//
      public override bool SendRequest( string request, ref string response, int receiveTimeout = 3000, bool logOutput = false, int logMaxLength = 600 )
      {
         // response is cleared first and is only assigned by Read, so a false result always comes
         // with an empty string.
         response = "";
         bool success = false;
         if(_socket != null && _socket.Connected)
         {
            try
            {
               byte[] msg = null;
               if(logOutput)
               {
                  // Long requests are shortened for the log only; with logMaxLength 600, a
                  // 1000-character request logs its first 600 characters plus "...".
                  string requestLog = request.Length > logMaxLength ? request.Substring( 0, logMaxLength ) + "..." : request;
                  ConsoleExt.Info( $"Request: {requestLog}{System.Environment.NewLine}" );
               }


               // ReqTermination from the config is appended. The text is ASCII-encoded, so
               // characters outside ASCII are sent as '?'.
               msg = System.Text.Encoding.ASCII.GetBytes( $"{request}{_config.ReqTermination}" );
               var bytesSent = _socket.Send( msg, msg.Length, 0 );

               // The reply is whatever Read collects within receiveTimeout ms. Read stops when the
               // first burst of bytes goes quiet, not at a terminator.
               success = Read( ref response, receiveTimeout, logOutput, logMaxLength );
            }
            catch(Exception ex)
            {
               ConsoleExt.Error( $"SendRequest error:{System.Environment.NewLine}{ex.Message}" );
            }
         }
         else
         {
            if(logOutput)
            {
               ConsoleExt.Error( $"Socket not connected" );
            }
         }
         return success;
      }

      //---------------------------------------------------//
      public override Telegram SendRequest( Telegram request, CallbackProgress eventCallback = null, int timeoutInMs = -1 )
      {
         Telegram ret = null;
         lock(_lockObj)
         {
            MessageV1 msg;
            // repetitions: 1 allows two attempts one second apart. A null result skips the loop
            // below and is returned.
            ret = SendRequestWithRepetition( request, repetitions: 1, sleepBetweenRepetitionsInMs: 1000 );
            msg = ret?.Payload;
            // msg is kept only for a progress message. Together with timeoutInMs it decides
            // whether the loop below waits for further telegrams.
            if(msg?.MsgType != MessageV1.MsgTypeE.Progress) msg = null;
            // The loop runs while the latest reply is a progress message or while a positive
            // timeoutInMs asks for a timed wait. Each pass then reads the next telegram line and
            // parses it.
            while(ret != null && (msg?.MsgType == MessageV1.MsgTypeE.Progress || timeoutInMs > 0))
            {
               string response = "";
               try
               {
                  // Without a callback no waiting happens here, and the pass goes straight to
                  // reading the next line.
                  if(eventCallback != null)
                  {
                     var progress = msg?.Data as DataCmnProgressV1;
                     if(progress != null)
                     {
                        // timeoutInMs is reset so that, once progress messages stop, the caller's
                        // timeout no longer keeps the loop running.
                        timeoutInMs = -1;
                        if(progress.TimeoutInMs > 0)
                        {
                           // The device's own timeout plus one second bounds the wait. For
                           // example, TimeoutInMs 5000 gives max 5 and about six one-second ticks,
                           // each reporting value 0 with a rising iteration count.
                           DateTime breaktime = DateTime.Now.AddMilliseconds( progress.TimeoutInMs + 1000 );
                           int value = 0;
                           int max = progress.TimeoutInMs / 1000;
                           int iteration = 1;
                           while(DateTime.Now <= breaktime)
                           {
                              if(progress.Stream)
                              {
                                 // In stream mode the socket is drained ten times per second so
                                 // the data is not lost during the wait; its last line is parsed
                                 // as the reply after the wait.
                                 for(int t = 0; t < 1000; t += 100)
                                 {
                                    response += ReadExisting();
                                    Task.Delay( 100 ).Wait();
                                 }
                              }
                              else
                              {
                                 Task.Delay( 1000 ).Wait();
                              }
                              eventCallback( value, max, iteration, 0, message: progress.Message, telegram: ret );
                              iteration++;
                           }
                           // ret is cleared after the timed wait, so the result now depends on the
                           // reply read below; if none arrives, null is returned.
                           ret = null;
                        }
                        else
                        {
                           // Without a device timeout, the progress values are passed on as they
                           // are and the next telegram is read at once.
                           eventCallback( progress.MinValue, progress.MaxValue, progress.Value, progress.TimeoutInMs, message: progress.Message, telegram: ret );
                        }
                     }
                     else
                     {
                        if(timeoutInMs > 0)
                        {
                           // With no progress data but a positive timeoutInMs, the wait lasts
                           // timeoutInMs plus one second with generic "Working..." ticks. The loop
                           // then breaks and the first reply is returned.
                           DateTime breaktime = DateTime.Now.AddMilliseconds( timeoutInMs + 1000 );
                           int value = 0;
                           int max = timeoutInMs / 1000;
                           int iteration = 1;
                           while(DateTime.Now <= breaktime)
                           {
                              Task.Delay( 1000 ).Wait();
                              eventCallback( value, max, iteration, 0, message: "Working...", telegram: null );
                              iteration++;

                           }
                           if(ret != null) break;
                        }
                        else
                        {
                           // Reached for a progress message whose data is not DataCmnProgressV1;
                           // the callback then gets only the telegram.
                           eventCallback( 0, 0, 0, 0, message: null, telegram: ret );
                        }
                     }
                  }
               }
               catch(Exception ex)
               {

               }

               // In stream mode the collected text is used. Otherwise one line is awaited: ReadTo
               // with repetitionsMax 0 makes a single attempt of up to two seconds and gives null
               // on failure.
               if(string.IsNullOrEmpty( response ))
               {
                  response = ReadTo( "\r\n", 0, LockableSerialPort.ExceptionHandlingE.ReturnNullString );
               }
               if(string.IsNullOrEmpty( response ) == false)
               {
                  try
                  {
                     // Only the last non-empty line counts. For example, "A\r\nB\r\n" parses "B",
                     // and earlier streamed lines are dropped.
                     ret = JsonConvert.DeserializeObject<Telegram>( response.Split( new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries ).Last() );
                     MessageV1 retMsg = ret.Payload;
                     msg = retMsg?.MsgType == MessageV1.MsgTypeE.Progress ? retMsg : null;
                  }
                  catch(Exception ex)
                  {
                     // A line that fails to parse ends the loop and returns the telegram held
                     // before it.
                     break;
                  }
               }
               else
               {
                  // No reply ends the loop with a null result.
                  ret = null;
               }
            }
         }
         return ret;
      }

      //---------------------------------------------------//
      public override bool SendRequestLooping( Telegram request, CallbackLooping loopingCallback = null, int timeoutInMs = -1, Func<bool> IsCancelled = null )
      {
         // Only a MessageV1 payload carrying DataReqResLoopingBase data can be looped. Anything
         // else returns false without sending.
         if(request == null
         || request.Payload == null
         || (request.Payload is MessageV1) == false
         || (request.Payload.Data is DataReqResLoopingBase) == false) return false;

         bool ready = false;
         int reference = request.Payload.Reference;
         var data = request.Payload.Data as DataReqResLoopingBase;
         // -1 marks package number, total and size as not yet known. These fields live in the
         // request itself, so each resend carries the current state and the caller's request
         // object is left changed.
         data.PackageNr = -1;
         data.PackagesTotal = -1;
         data.PackageSize = -1;
         // A negative timeoutInMs means no deadline. The loop then ends only when the last package
         // arrives or IsCancelled returns true.
         DateTime timeout = timeoutInMs < 0 ? DateTime.MaxValue : DateTime.Now.AddMilliseconds( timeoutInMs );
         Telegram response = null;
         lock(_lockObj)
         {
            while(ready == false && DateTime.Now <= timeout && (IsCancelled == null || IsCancelled() == false))
            {
               try
               {
                  // repetitions: 0 gives one attempt per pass; a missing or unusable reply just
                  // leads to another pass with no pause.
                  response = SendRequestWithRepetition( request, repetitions: 0, sleepBetweenRepetitionsInMs: 0 );
                  var rspMsg = response?.Payload;
                  if(rspMsg?.MsgType != MessageV1.MsgTypeE.Response || rspMsg?.Data == null) rspMsg = null;
                  if(rspMsg == null)
                  {
                     continue;
                  }
                  var rspData = rspMsg.Data as DataReqResLoopingBase;
                  if(rspData != null)
                  {
                     // A reply is skipped, and the same request resent, when its reference differs
                     // or when a field that is already known disagrees with the reply.
                     if(reference != rspMsg.Reference
                     || (data.PackageNr >= 0 && data.PackageNr != rspData.PackageNr)
                     || (data.PackagesTotal >= 0 && data.PackagesTotal != rspData.PackagesTotal)
                     || (data.PackageSize >= 0 && data.PackageSize != rspData.PackageSize))
                     {
                        continue;
                     }
                     if(loopingCallback != null)
                     {
                        loopingCallback( rspData.PackageNr, rspData.PackagesTotal, rspData.PackageSize, timeoutInMs, rspData.Label, response );
                     }
                     // The last package has number PackagesTotal - 1; with 3 packages, the loop
                     // finishes on the reply numbered 2.
                     if(rspData.PackageNr == rspData.PackagesTotal - 1)
                     {
                        ready = true;
                     }
                     else
                     {
                        // The number is stepped from the request's own value. After the first
                        // accepted reply it is 0, so the next reply must carry number 0. Total and
                        // size are taken from the reply and must match from then on.
                        data.PackageNr++;
                        data.PackagesTotal = rspData.PackagesTotal;
                        data.PackageSize = rspData.PackageSize;
                     }
                  }
                  else if(rspMsg.Data is DataCmnErrorV1)
                  {
                     // An error reply resets all three fields to unknown, so the exchange starts
                     // over.
                     data.PackageNr = -1;
                     data.PackagesTotal = -1;
                     data.PackageSize = -1;
                  }
               }
               catch
               {

               }

            }
         }
         // True only when the final package arrived before the deadline or cancellation.
         return ready;
      }

      //---------------------------------------------------//
      private Telegram SendRequestWithRepetition( Telegram request, int repetitions = 1, int sleepBetweenRepetitionsInMs = 1000, bool logOutput = true, int logMaxLength = 600 )
      {
         string ret = "";
         Telegram retTelegram = null;
         // An empty serialization returns null before anything is sent.
         string req = Telegram.ToJson( request, Formatting.None );
         if(string.IsNullOrEmpty( req ))
         {
            return null;
         }
         // Payloads other than MessageV1 compare as -1, so such a request accepts any reply that
         // also lacks a MessageV1 payload.
         int referenceToCompare = request.Payload is MessageV1 pld ? pld.Reference : -1;
         lock(_lockObj)
         {
            // repetitions counts extra tries: 0 means one attempt, 1 means two.
            while(retTelegram == null && repetitions >= 0)
            {
               // Pending input is drained first so an older reply is not taken for this one.
               string rx = ReadExisting();
               // WriteAndRead adds \r\n and SendRequest(string) then adds ReqTermination, so both
               // follow the JSON. A trailing \r\n on the reply is cut before parsing.
               ret = WriteAndRead( req, "\r\n", "\r\n", 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString );

               if(string.IsNullOrEmpty( ret ) == false)
               {
                  try
                  {
                     retTelegram = JsonConvert.DeserializeObject<Telegram>( ret );
                     int responseReference = retTelegram?.Payload is MessageV1 pld2 ? pld2.Reference : -1;
                     // A reply to another reference is discarded and the attempt counts as failed.
                     if(referenceToCompare != responseReference)
                     {
                        retTelegram = null;
                     }
                  }
                  catch(Exception ex)
                  {

                  }
               }

               if(retTelegram == null)
               {
                  // The pause also follows the last failed attempt, before null is returned.
                  System.Threading.Thread.Sleep( sleepBetweenRepetitionsInMs );
                  repetitions--;
               }
            }
         }
         return retTelegram;
      }

      //---------------------------------------------------//
      public string ReadTo( string termination, int repetitionsMax, LockableSerialPort.ExceptionHandlingE exceptionHandling = LockableSerialPort.ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer_DEPRECATED = true, bool test = false )
      {
         // The flag is forced to true, so the discard branch in the catch below does not run.
         avoidDiscardBuffer_DEPRECATED = true;

         string ret = System.String.Empty;
         int repetitions = 0;
         bool found = false;
         lock(_lockObj)
         {
            // With no terminator, the call just returns whatever is already buffered.
            if(termination == null || termination.Length == 0)
            {
               if(ret.Any( c => c > 0xFF ))
               {
                  return "";
               }
               if(test == true)
               {
                  System.Windows.MessageBox.Show( "ReadTo #0" );
               }

               ret = ReadExisting();
               WriteToLog( null, ret );
               return ret;
            }
            do
            {
               try
               {
                  string received = "";
                  // Each attempt waits up to two seconds, the private ReadTo's default receive
                  // timeout. A false result becomes a TimeoutException that is handled below.
                  if(ReadTo( ref received, termination ) == false)
                  {
                     throw new TimeoutException( "Termination not received" );
                  }
                  ret = received;
                  WriteToLog( null, ret );
                  if(cutTermination == false)
                  {
                     ret = ret + termination;
                  }
                  found = true;
               }
               catch(Exception ex)
               {
                  try
                  {
                     if(avoidDiscardBuffer_DEPRECATED == false)
                     {
                        ReadExisting();
                     }
                     Console.Write( "----- RX: ReadTo exception (" + ex.Message + ")" + System.Environment.NewLine );
                  }
                  catch(Exception ex_sub)
                  {
                  }
                  // repetitionsMax counts retries: 0 allows one attempt, 2 allows three. After
                  // that, exceptionHandling picks the result.
                  if(repetitions >= repetitionsMax)
                  {
                     if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ThrowException)
                     {
                        // The bare throw rethrows the caught exception and keeps its stack trace.
                        throw;
                     }
                     else if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ReturnNullString)
                     {
                        return null;
                     }
                     else if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ReturnNegativeInt)
                     {
                        return "-999";
                     }
                     else if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ReturnNegativeDouble)
                     {
                        return "-999.999";
                     }
                     else
                     {
                        return string.Empty;
                     }

                  }
               }
               repetitions++;
            } while(found == false);
         }

         return ret;
      }

      //---------------------------------------------------//
      public override void SetEncoding( System.Text.Encoding encoding )
      {
      }

      //---------------------------------------------------//
      public override void Send( object parameter, string termination = "" )
      {
         // parameter is turned into text by string concatenation, so a null parameter sends just
         // the termination.
         Write( parameter + termination );
      }

      //---------------------------------------------------//
      /// <summary>
      /// Sends the request as it is and reads until numOfChars characters have arrived or
      /// maxWriteReadDelayInMs has passed; a reply that stays short takes the exceptionHandling
      /// path.
      /// </summary>
      public override string WriteAndRead( string request, int numOfChars, int maxWriteReadDelayInMs = 1000, LockableSerialPort.ExceptionHandlingE exceptionHandling = LockableSerialPort.ExceptionHandlingE.ThrowException, bool avoidDiscardBuffer = false )
      {
         string ret = "";
         lock(_lockObj)
         {
            // Unless avoidDiscardBuffer is set, pending input is dropped so only the reply to this
            // request is counted.
            if(avoidDiscardBuffer == false)
            {
               ReadExisting();
            }
            Write( request );
            DateTime endTime = DateTime.Now.AddMilliseconds( maxWriteReadDelayInMs );
            while(ret.Length < numOfChars && DateTime.Now < endTime)
            {
               // Read appends to ret and is given the remaining time, at least 1 ms; with 400 ms
               // left, it waits up to 400 ms.
               Read( ref ret, (int)Math.Max( 1, (endTime - DateTime.Now).TotalMilliseconds ) );
            }
         }
         // The length check runs after the lock is released. A reply of at least numOfChars
         // characters is returned whole, even when longer.
         if(ret.Length >= numOfChars)
         {
            return ret;
         }
         if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ThrowException)
         {
            throw new Exception( $"TCP WriteAndRead exception: Receive timeout reached!" );
         }
         // Other modes take whatever LockableSerialPort.FailureResult returns for them.
         return LockableSerialPort.FailureResult( exceptionHandling );
      }

      //---------------------------------------------------//
      /// <summary>
      /// Sends the telegram once and collects every telegram line that arrives within waitInMs;
      /// lines that are no valid telegram are skipped.
      /// </summary>
      public override List<Telegram> SendRequestMultipleResponses( Telegram request, int waitInMs, Action<Telegram> eventCallback = null )
      {
         List<Telegram> responses = new List<Telegram>();
         string req = Telegram.ToJson( request, Formatting.None );
         lock(_lockObj)
         {
            // Old input is discarded before the request is sent with \r\n appended.
            ReadExisting();
            Write( req + "\r\n" );
            string received = "";
            DateTime endTime = DateTime.Now.AddMilliseconds( waitInMs );
            while(DateTime.Now < endTime)
            {
               // received keeps a trailing partial line between reads. For example, "A\r\nB"
               // yields line "A" and keeps "B" until its \r\n arrives.
               Read( ref received, (int)Math.Max( 1, (endTime - DateTime.Now).TotalMilliseconds ) );
               int end;
               while((end = received.IndexOf( "\r\n" )) >= 0)
               {
                  string line = received.Substring( 0, end );
                  received = received.Substring( end + 2 );
                  try
                  {
                     Telegram tg = JsonConvert.DeserializeObject<Telegram>( line );
                     if(tg != null)
                     {
                        responses.Add( tg );
                        // The callback runs inside the lock, once per telegram in arrival order,
                        // so other threads using this connection wait until collection ends.
                        eventCallback?.Invoke( tg );
                     }
                  }
                  catch(Exception)
                  {
                  }
               }
            }
         }
         // Text still lacking a final \r\n when time runs out is dropped.
         return responses;
      }

      //---------------------------------------------------//
      public override string WriteAndRead( string request, string requestTermination, string responseTermination, int repetitionsMax, int maxWriteReadDelayInMs = 1000, LockableSerialPort.ExceptionHandlingE exceptionHandling = LockableSerialPort.ExceptionHandlingE.ThrowException, bool cutTermination = true, bool avoidDiscardBuffer = false )
      {
         string ret = "";
         lock(_lockObj)
         {
            // The read uses SendRequest's default 3000 ms receive timeout, and SendRequest adds
            // ReqTermination after requestTermination.
            if(this.SendRequest( request + requestTermination, ref ret ))
            {
               if(cutTermination == true)
               {
                  // The terminator is removed only when it is the exact end. "OK\r\n" becomes
                  // "OK", but "OK\r\nX" stays as it is.
                  if(ret.EndsWith( responseTermination ))
                  {
                     ret = ret.Substring( 0, ret.Length - responseTermination.Length );
                  }
               }
               return ret;
            }
            else
            {
               // ReturnNegativeInt and ReturnNegativeDouble have no branch here and fall through
               // to the null at the end.
               if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ReturnNullString)
               {
                  return null;
               }
               else if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty)
               {
                  return "";
               }
               else if(exceptionHandling == LockableSerialPort.ExceptionHandlingE.ThrowException)
               {
                  // The thrown exception carries no message.
                  throw new Exception();
               }
            }
         }
         return null;
      }

      //---------------------------------------------------//
      public static string ReplaceChars( string text )
      {
         // Makes line breaks visible as escape text: a carriage return becomes a backslash
         // followed by r, and a line feed a backslash followed by n.
         Dictionary<string, string> charMap = new Dictionary<string, string>();
         charMap[ "\r" ] = "\\r";
         charMap[ "\n" ] = "\\n";
         return ReplaceChars( text, charMap );
      }

      //---------------------------------------------------//
      public static string ReplaceChars( string text, Dictionary<string, string> charMap )
      {
         // A null text returns null. Otherwise each map entry is applied in turn to the result of
         // the previous one.
         if(text == null) return null;
         foreach(var kv in charMap)
         {
            text = text.Replace( kv.Key, kv.Value );
         }
         return text;
      }

      //---------------------------------------------------//
      private void WriteToLog( string tx, string rx )
      {
      }
      #region PortFunctions
      //---------------------------------------------------//
      public string ReadExisting()
      {
         lock(_lockObj)
         {
            string received = "";
            // Read with timeout 0 returns at once when nothing is buffered. Otherwise it drains
            // bytes until the input stays quiet for 250 ms.
            Read( ref received, 0 );

            WriteToLog( null, received );
            return received;
         }
      }

      //---------------------------------------------------//
      public string ReadTo( string value )
      {
         lock(_lockObj)
         {
            string received = "";
            // The success flag is dropped, so on timeout the caller gets whatever partial text
            // arrived, possibly an empty string.
            ReadTo( ref received, value );
            WriteToLog( null, received );

            return received;
         }
      }
      #endregion
      //---------------------------------------------------//
      private bool Read( ref string response, int receiveTimeout = 2000, bool logOutput = false, int logMaxLength = 600 )
      {
         bool success = false;
         if(_socket != null && _socket.Connected == true)
         {
            lock(_lockObj)
            {
               try
               {
                  // ReceiveTimeout is set, but Receive is only called when Available reports data,
                  // so the loop itself enforces the wait.
                  _socket.ReceiveTimeout = receiveTimeout;
                  List<byte> responseBytes = new List<byte>();
                  DateTime endTime = DateTime.Now.AddMilliseconds( receiveTimeout );
                  // Before any byte arrives, the loop waits until endTime. Once at least one byte
                  // is in, it ends at the first check that finds nothing available.
                  while(_socket.Available > 0 || (responseBytes.Count == 0 && DateTime.Now < endTime))
                  {
                     if(_socket.Available == 0)
                     {
                        System.Threading.Thread.Sleep( 25 );
                     }
                     else
                     {
                        byte[] bytesSingle = new byte[ 1 ];
                        // Bytes are taken one per Receive call.
                        var cntRead = _socket.Receive( bytesSingle, bytesSingle.Length, 0 );
                        if(cntRead.Equals( 1 )) responseBytes.Add( bytesSingle[ 0 ] );
                        if(_socket.Available == 0)
                        {
                           // After a byte that empties the buffer, the loop pauses 250 ms so the
                           // rest of a message can arrive; a longer gap ends the read.
                           System.Threading.Thread.Sleep( 250 );
                        }
                     }
                  }
                  // New text is appended to what the caller passed in, and success counts that
                  // earlier text too.
                  response = response + System.Text.Encoding.ASCII.GetString( responseBytes.ToArray(), 0, responseBytes.Count );
                  success = response.Length > 0;
               }
               catch(Exception ex)
               {
                  ConsoleExt.Error( $"SendRequest error:{System.Environment.NewLine}{ex.Message}" );
               }
            }
         }
         else
         {
            if(logOutput)
            {
               ConsoleExt.Error( $"Socket not connected" );
            }
         }
         return success;
      }

      //---------------------------------------------------//
      private bool ReadTo( ref string response, string termination, int receiveTimeout = 2000, bool logOutput = false, int logMaxLength = 600 )
      {
         bool success = false;
         if(_socket != null && _socket.Connected == true)
         {
            lock(_lockObj)
            {
               try
               {
                  // Data is received in chunks of up to 256 bytes.
                  byte[] bytesReceived = new byte[256];
                  int bytesRead = 0;
                  _socket.ReceiveTimeout = receiveTimeout;
                  do
                  {
                     try
                     {
                        // Receive blocks for up to receiveTimeout. A timeout throws, is caught
                        // below, and ends the loop with success false.
                        bytesRead = _socket.Receive( bytesReceived, bytesReceived.Length, 0 );
                        response = response + System.Text.Encoding.ASCII.GetString( bytesReceived, 0, bytesRead );

                        // Only the end of the collected text is tested, so a terminator followed
                        // by more bytes in the same chunk keeps the loop reading.
                        if(response.EndsWith( termination ))
                        {
                           success = true;
                           // Setting bytesRead to 0 ends the loop; a Receive that returns 0 after
                           // the peer closes ends it the same way.
                           bytesRead = 0;
                        }
                     }
                     catch(Exception ex)
                     {
                        if(logOutput)
                        {
                           ConsoleExt.Error( $"Receive timeout after reading {bytesRead} bytes" );
                        }
                        bytesRead = 0;
                     }

                  }
                  while(bytesRead > 0);

                  if(logOutput)
                  {
                     string responseLog = response.Length > logMaxLength ? response.Substring( 0, logMaxLength ) + "..." : response;
                     ConsoleExt.Info( $"Response: {responseLog}" );
                  }
               }
               catch(Exception ex)
               {
                  ConsoleExt.Error( $"SendRequest error:{System.Environment.NewLine}{ex.Message}" );
               }
            }
         }
         else
         {
            if(logOutput)
            {
               ConsoleExt.Error( $"Socket not connected" );
            }
         }
         return success;
      }

      //---------------------------------------------------------------------------------------------//
      public override bool WriteAndValidate(ICommunication.PrioE prio,
                                            string writeCommand, string writeTxTermination,
                                            string readCommand, IExpectedResponse expectedResponse, string readTxTermination, string readRxTermination,
                                            int timeoutInMs = 5000, int waitAfterWriteInMs = 0, int waitBeforeDiscard = 1000)
      {
         bool success = false;
         string checkCmd = readCommand;
         string checkTerm = readTxTermination;
         // The deadline covers all rounds, and each round writes, reads back and validates.
         DateTime breakTime = DateTime.Now.AddMilliseconds(timeoutInMs);
         lock(_lockObj)
         {
            while(success == false && DateTime.Now <= breakTime)
            {
               // Write command
               string text = $"{writeCommand}{writeTxTermination}";
               // With PrioE.Safe the command is written, the optional pause taken, and its echo or
               // reply drained; the check then sends readCommand.
               if(prio == ICommunication.PrioE.Safe)
               {
                  this.Write(text);
                  WriteToLog(tx: text, rx: null);
                  if(waitAfterWriteInMs > 0)
                  {
                     System.Threading.Thread.Sleep( waitAfterWriteInMs );
                  }
                  ReadExisting();
               }
               else
               {
                  // Otherwise nothing is written here. The input is drained, and writeCommand
                  // itself is sent by the WriteAndRead below, whose reply is validated.
                  ReadExisting();
                  WriteToLog(tx: text, rx: null);
                  checkCmd = writeCommand;
                  checkTerm = writeTxTermination;
               }
               // Read expected response
               string chkRsp = this.WriteAndRead(request: checkCmd, requestTermination: checkTerm, responseTermination: readRxTermination, repetitionsMax: 0, exceptionHandling: LockableSerialPort.ExceptionHandlingE.ReturnNullString);
               
               // Check response's validity
               success = expectedResponse.IsValid( chkRsp );
               // A reply that fails IsValid, including the null WriteAndRead gives on a failed
               // read, leads to a pause and a drain. The whole round then repeats until
               // timeoutInMs runs out.
               if(!success)
               {
                  // In case of invalid response, wait and re-discard all incoming data
                  System.Threading.Thread.Sleep( waitBeforeDiscard );
                  ReadExisting();
               }
            }
         }
         return success;
      }

      //---------------------------------------------------//
      public void Write( string text, int blockingAfterWriteInMs = 0)
      {
         lock(_lockObj)
         {
            if(_socket != null && _socket.Connected == true)
            {
               try
               {
                  // The text is ASCII-encoded, so characters outside ASCII go out as '?'.
                  byte[] msg = System.Text.Encoding.ASCII.GetBytes( text );
                  var bytesSent = _socket.Send( msg, msg.Length, 0 );
               }
               catch(Exception ex)
               {
                  ConsoleExt.Error( $"SendRequest error:{System.Environment.NewLine}{ex.Message}" );
               }
            }
            
            // The log call runs even when the socket is not connected and nothing was sent.
            WriteToLog( text, null );
         }
         // The pause happens after the lock is released, so other threads can use the connection
         // meanwhile.
         if(blockingAfterWriteInMs > 0)
         {
            System.Threading.Thread.Sleep( blockingAfterWriteInMs );
         }
      }

      //---------------------------------------------------//
      public void Write(byte[] buffer, int offset, int count)
      {
         lock(_lockObj)
         {
            if(_socket != null && _socket.Connected == true)
            {
               try
               {
                  var bytesSent = _socket.Send( buffer, offset, count, 0 );
               }
               catch(Exception ex)
               {
                  ConsoleExt.Error( $"SendRequest error:{System.Environment.NewLine}{ex.Message}" );
               }
            }
         }
      }

      //---------------------------------------------------//
      public void Write(char[] buffer, int offset, int count)
      {
         lock(_lockObj)
         {
            // Unlike the byte overload, a null or empty buffer is skipped.
            if(_socket != null && _socket.Connected == true && buffer != null && buffer.Length > 0)
            {
               try
               {
                  // Each char keeps only its low 8 bits. The whole buffer is converted before
                  // offset and count select the bytes to send.
                  var bytesSent = _socket.Send(buffer.Select(c => (byte)c).ToArray(), offset, count, 0);
               }
               catch(Exception ex)
               {
                  ConsoleExt.Error( $"SendRequest error:{System.Environment.NewLine}{ex.Message}" );
               }
            }
         }
      }

      //---------------------------------------------------//
      public void WriteLine( string text )
      {
         // Text and terminator go out as two separate sends.
         Write( text, 0 );
         Write( "\r\n", 0 );
      }
   }
   //---------------------------------------------------//
}
