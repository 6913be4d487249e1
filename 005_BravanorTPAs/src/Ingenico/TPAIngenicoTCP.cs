/*
 * Drives an Ingenico terminal over one persistent TCP socket. The constructor or Connect opens the
 * socket, SendMsg writes ASCII commands and ReceiveMessage reads one reply chunk. GetStatus sends
 * a status command, parses the fixed-width reply and reports out-of-service through the injected
 * state object and logger. SupervisorMode checks status, sends the supervisor command and closes
 * the socket when it finishes. The remaining transaction operations return tasks that fault with
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Bravanor.Commons;
using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Ingenico;
public class TPAIngenicoTCP : BaseTPA, ITPA
{
    /// <summary>
    /// Appended as one character to the status command; set to 1 in the constructor.
    /// </summary>
    private int _printMode;
    private TPARequestIngenico _request;

    #region TCP  client
    //Tcp client - Socket

    private System.Net.Sockets.TcpClient? _tcpClient; //Persistent TCP
    private System.Net.Sockets.NetworkStream? _stream;

    public TPAIngenicoTCP(TPARequestIngenico request, ITPAState state) : base(TPAModelEnum.INGENICO)
    {
        _state = state;
        _printMode = 1;
        _request = request;

        if (request != null)
        {
            // The TcpClient constructor connects synchronously, so creating this object fails if
            // the terminal is unreachable. With a null request no socket exists and a later
            // Connect fails on the null _request.
            _tcpClient = new System.Net.Sockets.TcpClient(request.DeviceIP, request.Port);
            
            _tcpClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                                               System.Net.Sockets.SocketOptionName.KeepAlive, true);
            _stream = _tcpClient.GetStream();
        }
    }

    protected async Task<bool> Disconnect()
    {
        if (_tcpClient != null)
        {
            try
            {
                // Any failure while closing is replaced by EZSTPAConnectionException, losing the
                // original exception.
                _stream?.Close();
                _tcpClient?.Close();
            }
            catch (Exception ex)
            {
                throw new EZSTPAConnectionException();
            }
        }

        await Task.CompletedTask;
        return true; //not connected
    }

    public async Task<bool> Connect()
    {
        try
        {
            // Closes any existing socket first so reconnecting never leaves an old stream open.
            await Disconnect();

            _tcpClient = new System.Net.Sockets.TcpClient(_request.DeviceIP, _request.Port);
            _tcpClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                                               System.Net.Sockets.SocketOptionName.KeepAlive, true);
            _stream = _tcpClient.GetStream();

            return _tcpClient.Connected;
        }
        catch (Exception ex)
        {
            throw new EZSTPAConnectionException();
        }
    }

    public string ReceiveMessage()
    {
        try
        {
            byte[] data = new byte[1024];
            // A single Read of at most 1024 bytes: a longer or split reply is returned in pieces.
            // A read of 0 bytes, meaning the peer closed, yields an empty string.
            int bytesRead = _stream.Read(data, 0, data.Length);
            return Encoding.ASCII.GetString(data, 0, bytesRead);
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine("Error receiving message: " + e.Message);
            throw;
        }
    }

    private StatusResponse ParseStatusResponse(string rawMessage)
    {
        StatusResponse response = new StatusResponse();

        try
        {
            // Remove os primeiros 4 bytes (comprimento)
            rawMessage = rawMessage.Remove(0, 4);

            // Parsing dos campos
            string commandCode = rawMessage.Substring(0, 4);
            // Needs at least 48 characters including the 4-character prefix. A shorter reply
            // throws in Substring and the catch returns the response with every field still null.
            if (commandCode == "M000")
            {
                string responseCode = rawMessage.Substring(4, 3);
                string operatorMessage = rawMessage.Substring(7, 16);
                string profileDescription = rawMessage.Substring(23, 20);
                string posStatus = rawMessage.Substring(43, 1);

                // Preenche o objeto
                response.CommandCode = commandCode;
                response.ResponseCode = responseCode;
                response.OperatorMessage = operatorMessage;
                response.ProfileDescription = profileDescription;
                response.PosStatus = posStatus;
            }

            return response;
        }
        catch
        {
            return response;
        }
    }

    private bool IsConnected()
    {
        return _tcpClient != null && _tcpClient.Connected;
    }

    protected bool GetStatus()
    {
        bool success = false;
        SendMsg("0018M00005KK0200" + _printMode.ToString() + "0");
        string statusMSg = ReceiveMessage();
        StatusResponse stateTPA = ParseStatusResponse(statusMSg);

        // Both conditions are required; an unparsed reply has a null ResponseCode and so counts as
        // out of service.
        success = stateTPA.ResponseCode == "000" && stateTPA.PosStatus == "2";

        if (!(success))
        {
            _state.Failure("TPA fora de serviço");
            _logger.Information("==NOTIFY_OUT_OF_SERVICE==");

            return false;
        }

        _logger.Information("==NOTIFY_IN_SERVICE==");

        return success;
    }

    static byte Lrc(string s)
    {
        byte lrc = 0;
        foreach (char c in s)
        {
            // XOR of the low byte of each character; for "AB" this is 0x41 ^ 0x42 = 0x03.
            lrc ^= (byte)c;
        }

        return lrc;
    }

    protected string FormatMsg(string msg)
    {
        // Prefixes four '0' characters to the message.
        return "0000" + msg;
    }

    /// <summary>
    /// Sends a message to the TPA (Terminal Payment Application).
    /// </summary>
    /// <param name="msg">The message to be sent.</param>
    /// <exception cref="System.InvalidOperationException">Thrown when not connected to the TPA.</exception>
    public void SendMsg(string msg)
    {
        try
        {
            if (!IsConnected())
            {
                // Thrown inside the try, so it is logged to the console like a write error and
                // then rethrown.
                throw new System.InvalidOperationException("Not connected to TPA.");
            }

            byte[] buffer = Encoding.ASCII.GetBytes(msg);
            _stream.Write(buffer, 0, buffer.Length);
            System.Console.WriteLine("Message sent: " + msg);
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine("Error sending message: " + e.Message);
            throw;
        }
    }

    public async Task ClosePeriod()
    {
        await Task.CompletedTask;
        // Because the method is async, the exception is stored in the returned task and surfaces
        // when the caller awaits it.
        throw new NotSupportedException();
    }

    public async Task LastTransaction(string originalId)
    {
        await Task.CompletedTask;
        throw new NotSupportedException();
    }

    public async Task MaintenanceMode()
    {
        await Task.CompletedTask;
        throw new NotSupportedException();
    }

    public async Task OpenPeriod()
    {
        await Task.CompletedTask;
        throw new NotSupportedException();
    }

    public async Task Purchase(int cents)
    {
        await Task.CompletedTask;
        throw new NotSupportedException();
    }

    public async Task Refund(string reference, int returnAmountCents)
    {
        await Task.CompletedTask;
        throw new NotSupportedException();
    }

    public async Task SupervisorMode()
    {
        try
        {
            // Send supervisor request
            if (GetStatus())
            {
                // Sent only after GetStatus reports the terminal in service; otherwise nothing is
                // sent and the socket is still closed by the finally block.
                SendMsg("0010M00501");


                string response = ReceiveMessage();//wait for response

                if (IsConnected())
                {
                    _state.Processing("MENU SUPERVISOR");

                    do  //Wait for a response
                    {
                        if (!string.IsNullOrEmpty(response))
                        {
                            // The non-empty reply text itself is passed to the state object as the
                            // success message.
                            _state.Success(response);
                            return;
                        }
                        System.Threading.Thread.Sleep(1000); //Sleep
                        response = ReceiveMessage();
                        if (string.IsNullOrEmpty(response))
                        {
                            break; // An empty read means the peer closed the connection
                        }
                    } while (string.IsNullOrEmpty(response) && IsConnected());//If !Empty ->Success, else will keep waiting
                }

                _state.Failure("TPA não respondeu correctamente");
            }
        }
        finally
        {
            // Runs on every path, including exceptions from SendMsg or ReceiveMessage. The socket
            // is therefore closed afterwards, and the next command needs Connect first or SendMsg
            // throws.
            await Disconnect();
        }
    }

    public async Task<bool> Cancel()
    {
        await Task.CompletedTask;
        throw new NotSupportedException();
    }


    #endregion
}
