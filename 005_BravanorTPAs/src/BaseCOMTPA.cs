/*
 * Shared serial-port plumbing for terminals reached over a COM line. The constructor opens the
 * port from the request. Subclasses frame text with FormatMsg, send it through SendMsg, confirm it
 * with WaitACK and collect replies with ReadBuffer or ReadResponse, all through the one
 * _serialPort. Connect reopens that same port and Disconnect closes it, and FormatTPAReceipt
 * prepares receipt text for printing.
 */
using System;
using System.Text;
using Bravanor.Commons;
using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;
using System.IO.Ports;

namespace Bravanor.TPAs
{
    public abstract class BaseCOMTPA : BaseTPA, ITPA
    {
        /// <summary>
        /// Null when the constructor got no request. Connect, Disconnect and IsConnected check for
        /// that, but ReadBuffer and WaitACK do not.
        /// </summary>
        protected SerialPort _serialPort;
        /// <summary>
        /// Bytes from the latest ReadBuffer call. It is replaced by a new array each time and is
        /// empty when nothing had arrived.
        /// </summary>
        protected byte[] _bufferRead = [];
        protected int _printMode;
        private string stringRead = string.Empty;

        protected abstract string FormatMsg(string msg);

        protected abstract bool GetStatus(bool onlyActivate = false);
        protected abstract bool Idle();

        protected abstract string ReadResponse(int READ_TIMEOUT);

        public abstract Task OpenPeriod();
        public abstract Task ClosePeriod();

        public abstract Task MaintenanceMode();

        public abstract Task Purchase(int cents);
        public abstract Task Refund(string reference, int returnAmountCents);

        public abstract Task SupervisorMode();

        

        protected BaseCOMTPA(TPARequestBaseCOM request, TPAModelEnum tpaModel) : base(tpaModel)
        {
            if (request != null)
            {
                // The name is COM plus the number, so PortNumber 3 gives COM3. Reads and writes
                // time out after 5000 ms.
                _serialPort = new SerialPort("COM" + request.PortNumber, request.BaudRate);
                _serialPort.ReadTimeout = 5000;
                _serialPort.WriteTimeout = 5000;
                _serialPort.Close();
                // Open throws from the constructor if the port cannot be opened, so an instance
                // built with a request starts with an open port.
                _serialPort.Open();
            }
        }


        /// <summary>
        /// Sleeps one second only if nothing is waiting, then reads exactly the bytes available at
        /// that moment, decodes them as UTF-8 and echoes them to the console. A reply that is still
        /// arriving is split across calls, and an empty buffer yields a zero-length array.
        /// </summary>
        protected void ReadBuffer()
        {
            if (_serialPort.BytesToRead == 0)
            {
                System.Threading.Thread.Sleep(1000);
            }

            _bufferRead = new byte[_serialPort.BytesToRead];
            _serialPort.Read(_bufferRead, 0, _bufferRead.Length);
            stringRead = Encoding.UTF8.GetString(_bufferRead);
            Console.WriteLine(stringRead);
        }


        /// <summary>
        /// Polls for up to about five seconds and scans received characters in order, returning on
        /// the first 21 (NAK, false) or 6 (ACK, true). For input x, 6, 21 the ACK wins. Other
        /// characters, and anything after the deciding one, are discarded. A timeout also returns
        /// false, so NAK and silence look alike to callers.
        /// </summary>
        protected bool WaitACK()
        {
            uint waitUntil = (uint)(Environment.TickCount + 5000);
            do
            {
                if (_serialPort.BytesToRead > 0)
                {
                    string receive = _serialPort.ReadExisting();
                    if (receive.Length > 0)
                    {
                        for (int i = 0; i < receive.Length; i++)
                        {
                            char c = receive[i];
                            if (c == 21)
                            {
                                _logger.Information("Received NACK");
                                return false;
                            }
                            if (c == 6)
                            {
                                _logger.Information("Received ACK");
                                return true;
                            }
                        }
                    }
                }
            }
            while ((uint)Environment.TickCount < waitUntil);

            return false;
        }

        /// <summary>
        /// Disconnect discards pending buffers and closes the port, then Open runs again and IsOpen
        /// is the result. Without a port it returns false. Any failure, including one Disconnect
        /// already wrapped, surfaces as EZSTPAConnectionException without the original exception.
        /// </summary>
        public virtual Task<bool> Connect()
        {
            try
            {
                Disconnect();
                if (_serialPort != null)
                {
                    _serialPort.Open();
                    return Task.FromResult(_serialPort.IsOpen);
                }

                return Task.FromResult(false);
            }
            catch (Exception)
            {
                throw new EZSTPAConnectionException();
            }
        }

        /// <summary>
        /// Discards unread input and unsent output only while the port is open, since those calls
        /// need an open port, then closes it. Returns true even when there is no port.
        /// </summary>
        protected bool Disconnect()
        {
            if (_serialPort != null)
            {
                try
                {
                    if (_serialPort.IsOpen)
                    {
                        _serialPort.DiscardInBuffer();
                        _serialPort.DiscardOutBuffer();
                    }

                    _serialPort.Close();
                }
                catch (Exception)
                {
                    throw new EZSTPAConnectionException();
                }
            }

            return true;
        }

        protected bool IsConnected()
        {
            if (_serialPort != null)
            {
                return _serialPort.IsOpen;
            }

            return false;
        }

        /// <summary>
        /// Accented Latin letters, ª and º become bare ASCII letters with their case kept, so Ação
        /// becomes Acao and the final uppercasing gives ACAO. Null or empty input returns an empty
        /// string.
        /// </summary>
        protected string FormatTPAReceipt(string prnstr, int printerType)
        {
            string text = string.Empty;
            if (!string.IsNullOrEmpty(prnstr))
            {
                for (int i = 0; i < prnstr.Length; i++)
                {
                    switch (prnstr[i])
                    {
                        case 'À':
                        case 'Á':
                        case 'Â':
                        case 'Ã':
                        case 'Ä':
                            {
                                text += "A";
                                continue;
                            }
                        case 'È':
                        case 'É':
                        case 'Ê':
                        case 'Ë':
                            {
                                text += "E";
                                continue;
                            }
                        case 'Ì':
                        case 'Í':
                        case 'Î':
                        case 'Ï':
                            {
                                text += "I";
                                continue;
                            }
                        case 'Ò':
                        case 'Ó':
                        case 'Ô':
                        case 'Õ':
                        case 'Ö':
                            {
                                text += "O";
                                continue;
                            }
                        case 'Ù':
                        case 'Ú':
                        case 'Û':
                        case 'Ü':
                            {
                                text += "U";
                                continue;
                            }
                        case 'Ç':
                            {
                                text += "C";
                                continue;
                            }
                        case 'à':
                        case 'á':
                        case 'â':
                        case 'ã':
                        case 'ä':
                            {
                                text += "a";
                                continue;
                            }
                        case 'è':
                        case 'é':
                        case 'ê':
                        case 'ë':
                            {
                                text += "e";
                                continue;
                            }
                        case 'ì':
                        case 'í':
                        case 'î':
                        case 'ï':
                            {
                                text += "i";
                                continue;
                            }
                        case 'ò':
                        case 'ó':
                        case 'ô':
                        case 'õ':
                        case 'ö':
                            {
                                text += "o";
                                continue;
                            }
                        case 'ù':
                        case 'ú':
                        case 'û':
                        case 'ü':
                            {
                                text += "u";
                                continue;
                            }
                        case 'ª':
                            {
                                text += "a";
                                continue;
                            }
                        case 'º':
                            {
                                text += "o";
                                continue;
                            }
                        case 'ç':
                            {
                                text += "c";
                                continue;
                            }
                        case '€':
                            // The euro sign becomes E when printerType is below 2 or equals 4, and
                            // stays as it is for any other type.
                            text = ((printerType < 2 || printerType == 4) ? (text + "E") : (text + "€"));
                            continue;
                    }

                    text += prnstr[i];
                }
            }

            // CRLF is replaced before a lone CR so that a pair becomes one newline, not two: a CR
            // LF b CR c gives a LF b LF c. A literal backslash-n also becomes a newline. Logo
            // markers are dropped, the listed symbols map to the euro sign, and uppercasing comes
            // last.
            return text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\\n", "\n")
                .Replace("@@LOGO_CTLS@@", "")
                .Replace("{CTLS_LOGO}", "")
                .Replace("¤", "€")
                .Replace("ñ", "€")
                .Replace("?", "€")
                .ToUpper();
        }

        /// <summary>
        /// Frames the text with FormatMsg, logs before and after the write, and sends it. A closed
        /// port or a failed write is only logged, so this never throws and the caller cannot tell;
        /// WaitACK is how delivery is confirmed.
        /// </summary>
        protected void SendMsg(string msg)
        {
            try
            {
                if (IsConnected())
                {
                    string message = FormatMsg(msg);
                    _logger.Information(">>SEND_START>> " + message);
                    _serialPort.Write(message);
                    _logger.Information(">>SEND_FINISH>> " + message);
                }
                else
                {
                    _logger.Information("==ERROR_SENDMSG_NOT_CONNECTED==");
                }
            }
            catch (Exception)
            {
                _logger.Information("==ERROR_SENDMSG_EXCEPTION==");
            }
        }

        public virtual Task LastTransaction(string originalId)
        {
            _state.Success("Função não disponível neste TPA");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancelling is unsupported by default, so this returns false and leaves the state alone.
        /// </summary>
        public virtual Task<bool> Cancel()
        {
            return Task.FromResult(false);
        }
    }
}
