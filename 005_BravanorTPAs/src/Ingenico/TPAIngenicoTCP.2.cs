/*
 * Talks to the terminal over TCP instead of a serial port. Commands are written as raw ASCII with
 * a four-character prefix supplied by the caller, and each reply is a single stream read decoded
 * as ASCII. The constructor connects at once when given a request, and Connect replaces the
 * current client with a new one. SupervisorMode runs a status check, sends the menu command, and
 * reports the first non-empty reply through the shared ITPAState, disconnecting in a finally
 * block.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Ingenico
{
    public partial class TPAIngenicoTCP : BaseTPA, Interfaces.ITPA
    {
        private TcpClient _tcpClient;
        private int _printMode;
        private TPARequestIngenico _request;
        private NetworkStream _stream;

        /// <summary>
        /// Print mode is fixed at 1. A non-null request opens the connection here, so the
        /// constructor throws if the terminal cannot be reached. A null request leaves the client
        /// and stream null.
        /// </summary>
        public TPAIngenicoTCP(TPARequestIngenico request, ITPAState state) : base(TPAModelEnum.INGENICO)
        {
            _state = state;

            _printMode = 1;
            _request = request;

            if (request != null)
            {
                _tcpClient = new TcpClient(request.DeviceIP, request.Port);
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _stream = _tcpClient.GetStream();
            }
        }

        /// <summary>
        /// Closes the stream, then the client, and returns true even when there was nothing to
        /// close. A failure while closing is rethrown as EZSTPAConnectionException.
        /// </summary>
        protected bool Disconnect()
        {
            if (_tcpClient != null)
            {
                try
                {
                    _stream?.Close();
                    _tcpClient?.Close();
                }
                catch (Exception)
                {
                    throw new EZSTPAConnectionException();
                }
            }

            return true;
        }

        public bool Connect()
        {
            try
            {
                // Any existing client is closed before a new one is opened with keep-alive. A
                // failure at either step comes out as EZSTPAConnectionException.
                Disconnect();

                _tcpClient = new TcpClient(_request.DeviceIP, _request.Port);
                _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                _stream = _tcpClient.GetStream();
                return _tcpClient.Connected;
            }
            catch (Exception)
            {
                throw new EZSTPAConnectionException();
            }
        }

        public string ReceiveMessage()
        {
            try
            {
                // One Read of up to 1024 bytes. It blocks until data arrives and can return part
                // of a reply or several replies at once. When the peer has closed the connection,
                // Read returns 0 and an empty string is returned.
                byte[] data = new byte[1024];
                int bytesRead = _stream.Read(data, 0, data.Length);
                string receivedMessage = Encoding.ASCII.GetString(data, 0, bytesRead);

                return receivedMessage;
            }
            catch (Exception ex)
            {
                // Handle exceptions
                Console.WriteLine("Error receiving message: " + ex.Message);
                throw;
            }
        }

        private StatusResponse ParseStatusResponse(string rawMessage)
        {
            var result = new StatusResponse();
            try
            {
                // The four-character prefix is removed first, and the M000 fields are then read at
                // the same offsets as in the serial parser. Any failure returns an empty result,
                // which GetStatus treats as out of service.
                rawMessage = rawMessage.Remove(0, 4);
                //Set object code and response code in response object
                string idMessage = rawMessage.Substring(0, 4);
                if (idMessage == "M000")
                {
                    string responseCode = rawMessage.Substring(4, 3);
                    string responseMessage = rawMessage.Substring(7, 16);
                    string profileDescription = rawMessage.Substring(23, 20);
                    string posStatus = rawMessage.Substring(43, 1);

                    result.CommandCode = idMessage;
                    result.ResponseCode = responseCode;
                    result.OperatorMessage = responseMessage;
                    result.ProfileDescription = profileDescription;
                    result.PosStatus = posStatus;
                }
                return result;
            }
            catch
            {
                return result;
            }
        }

        private bool IsConnected()
        {
            return _tcpClient != null && _tcpClient.Connected;
        }

        protected bool GetStatus()
        {
            bool success = false;

            // There is no pause, and the reply is read right after sending, so a single Read must
            // hold the whole M000 reply.
            SendMsg("0018M00005KK0200" + _printMode.ToString() + "0");

            string response = ReceiveMessage();
            StatusResponse status = ParseStatusResponse(response);

            success = (status.ResponseCode == "000" && status.PosStatus == "2");
            if (!success)
            {
                _state.Failure("TPA fora de serviço");
                _logger.Information("==NOTIFY_OUT_OF_SERVICE==");
                return false;
            }
            _logger.Information("==NOTIFY_IN_SERVICE==");

            return success;
        }

        private static byte Lrc(string s)
        {
            byte lrc = 0;

            var x = s;
            foreach (var c in x)
                lrc ^= (byte)c;
            return lrc;
        }

        protected string FormatMsg(string msg)
        {
            return "0000" + msg;
        }

        public void SendMsg(string msg)
        {
            try
            {
                if (!IsConnected())
                    throw new InvalidOperationException("Not connected to TPA.");

                // The message is written exactly as given, with no framing or check byte. Callers
                // put the four-character prefix in front of the command themselves.
                byte[] data = Encoding.ASCII.GetBytes(msg);
                _stream.Write(data, 0, data.Length);
                Console.WriteLine("Message sent: " + msg);
            }
            catch (Exception ex)
            {
                // Handle exceptions
                Console.WriteLine("Error sending message: " + ex.Message);
                throw;
            }
        }

        public void SupervisorMode()
        {
            try
            {
                if (!GetStatus())
                    return;

                SendMsg("0010M00501");
                // Whatever the terminal sends first, whether an ACK or data, is reported as the
                // result; an empty read is retried inside the loop.
                string message = ReceiveMessage();
                // The loop retries once per second while the first read, or any later one, is
                // empty and the client still reports connected. The finally block disconnects in
                // every case, including the early return after a failed status check.
                if (IsConnected())
                {
                    _state.Processing("MENU SUPERVISOR");
                    do
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            _state.Success(message);
                            return;
                        }

                        Thread.Sleep(1000);
                        message = ReceiveMessage();
                    } while (string.IsNullOrEmpty(message) && IsConnected());
                }

                _state.Failure("TPA não respondeu correctamente");
            }
            finally
            {
                Disconnect();
            }
        }
    }
}
