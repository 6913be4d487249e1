using System;
using Serilog;
using System.IO.Ports;
using Bravanor.TPAs.Commons;
using Bravanor.TPAs.Model;
using Newtonsoft.Json;

namespace Bravanor.TPAs.Verifone
{
    /// <summary>
    /// Base for serial-line terminals. It owns the port and the LRC, while subclasses supply
    /// framing (FormatMsg) and reply reading (ReadResponse).
    /// </summary>
    public abstract class TPAVerifone : BaseAPITPA
    {
        /// <summary>
        /// The comms port that the terminal is connected to.
        /// </summary>
        protected readonly SerialPort _serialPort;

        /// <summary>
        /// Variável que representa o tempo máximo de espera para uma resposta
        /// </summary>
        protected int TIMEOUT_MILISECONDS = 1000 * 60 * 5;

        public TPAVerifone(TPARequest request, TPAModelEnum modelType): base(modelType)
        {
            // Missing request values become 0. For Parity and Handshake, 0 means None, but
            // SerialPort rejects 0 for BaudRate, DataBits and StopBits with
            // ArgumentOutOfRangeException, so those must be supplied.
            _serialPort = new SerialPort
            {
                PortName = request.PortName,
                BaudRate = request.BaudRate ?? 0,
                DataBits = request.DataBits ?? 0,
                StopBits = request.StopBits ?? 0,
                Parity = (Parity)(request.Parity ?? 0),
                Handshake = (System.IO.Ports.Handshake)(request.Handshake ?? 0),
                ReadTimeout = request.ReadTimeout ?? 0,
                WriteTimeout = request.WriteTimeout ?? 0
            };
        }

        #region DLL Imports 

        /// <summary>
        /// Produces one byte per character, keeping only the low 8 bits: '€' (U+20AC) becomes 0xAC.
        /// No text encoding is applied, so the LRC character is sent as the exact byte it was
        /// computed as.
        /// </summary>
        internal static byte[] ConvertMessageToBytes(string text)
        {
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; ++i)
            {
                bytes[i] = ((byte) text[i]);
            }            
            return bytes;
        }

        protected bool IsConnected()
        {
            return _serialPort.IsOpen;
        }

        /// <summary>
        /// XOR of every byte; an empty string gives 0. Example: "AB" gives 0x41 ^ 0x42 = 0x03.
        /// </summary>
        public static byte Lrc(string msg)
        {
            byte lrc = 0;
            
            foreach (byte c in ConvertMessageToBytes(msg))
            {
                lrc = (byte)(lrc ^ c);
            }

            return lrc;
        }

        #endregion 

        #region Parse Methods Protected

        /// <summary>
        /// * Exemplo Resposta de Pagamento: 0030GS061010S3R200 OPERACAO INVALIDAALLOW TRANSACTION BASED
        /// * Exemplo Resposta de Equipamento Desativado: 0030GS02
        /// </summary>
        /// <param name="rawMessage"></param>
        /// <returns></returns>  
        protected virtual BasicResponse ParseBasicResponse(string rawMessage)
        {
            // Os primeiros dois caracteres correspondem ao código de resposta da comanda que nos interessa
            var responseCode = rawMessage.Substring(0, 2); 

            // Os quartos caracteres seguintes correspondem ao comando que nos interessa
            var commandCode = rawMessage.Substring(2, 4);

            // Needs at least 6 characters; a shorter or null message throws.
            return new BasicResponse
            {
                CommandCode = commandCode,
                ResponseCode = responseCode
            };
        }

        /// <summary>
        /// Resposta Estado do Terminal:     4133GS1200071002000000a3815000931<24><21>
        /// * Validar a comanda GS12: Operação realizada com sucesso
        /// * Validar o estado do equipamento (id = 4): Pronto para Executar Operação
        /// * Validar o estado da comunicação (id = 3): Ligação estabelecida ao Anfitrião
        /// * Validar o estado do período (id = 2): Período fechado
        /// * Validar o estado da impressora (id= 1): Sem anomalias
        /// * Validar o estado do leitor de cartões (id= 0): Sem anomalias
        /// </summary>
        /// <param name="rawMessage"></param>
        /// <returns></returns>
        protected virtual StatusResponse ParseStatusResponse(string rawMessage)
        {
            // Nova proposta para validação do estado do terminal Verifone VX520

            StatusResponse response = new StatusResponse();

            // Fixed offsets: 0–1 response code and 2–5 command. Then one character each for
            // equipment (6), connection (7), period (8), printer (9) and card reader (10). Fewer
            // than 11 characters throws.
            response.CommandCode = rawMessage.Substring(2, 4);
            response.ResponseCode = rawMessage.Substring(0, 2);

            // Os quartos caracteres correspondem ao estado do equipamento (id=4)
            response.EquipmentStatus = rawMessage.Substring(6, 1);

            response.ConnectionStatus = rawMessage.Substring(7, 1);

            // Os no 8 caracteres corresponde ao estado do período (ID=2)
            response.OpenStatus = rawMessage.Substring(8, 1);

            // Os nos 9 caracteres corresponde ao estado de impressora (ID=1)
            response.PrinterStatus = rawMessage.Substring(9, 1);

            //Os no 10 caracteres corresponde ao estado de leitor de cartões (ID=0)
            response.CardReaderStatus = rawMessage.Substring(10, 1);

            return response;
        }

        protected virtual PeriodResponse ParsePeriodResponse(string rawMessage)
        {
            PeriodResponse response = new PeriodResponse();
            return response;
        }

        protected virtual PaymentResponse ParsePaymentResponse(string rawMessage)
        {
            // UIData
            PaymentResponse response = new PaymentResponse();
            return response;
        }

        protected virtual RefundResponse ParseRefundResponse(string rawMessage) {
            // UIData
            RefundResponse response = new RefundResponse();
            return response;
        }

        #endregion

        protected abstract string FormatMsg(string msg);

        protected void SendMsg(string msg)
        {
            if (!_serialPort.IsOpen) Connect();

            // Formatar mensagem de acordo com o modelo do Terminal
            var msgT1 = FormatMsg(msg);
            
            // Written one byte per character, and logged as the framed text with control
            // characters included.
            var msgT2 = ConvertMessageToBytes(msgT1);
            _serialPort.Write(msgT2, 0, msgT2.Length);
            _logger.Information(">>SENT>> " + msgT1);
        }

        protected virtual void Handshake()
        {
            // DTR is held high for SORTEEN_SECONDS and then dropped.
            _serialPort.DtrEnable = true;
            sleep(SORTEEN_SECONDS);
            _serialPort.DtrEnable = false;
        }

        protected void Connect(bool DTR = false)
        {
            // An open port is closed and reopened. The DTR pulse happens only when requested.
            if (_serialPort.IsOpen) Disconnect();
            
            _serialPort.Open();
            
            if (DTR) Handshake();
        }

        protected void Disconnect()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
        }

        protected bool WaitACK()
        {
            // Retries once if the first wait times out; the retry's result is then the answer.
            if (!SendMsgAndWait("ACK")) return SendMsgAndWait("ACK");
            
            return true;
        }

        protected virtual int ReadByte(int READ_TIMEOUT) { return -1; }

        protected virtual bool SendMsgAndWait(string ACK_TYPE)
        {
            // The deadline is MINUTE ahead in TickCount milliseconds. Any byte equal to
            // VERIFONE_VX_ACK anywhere in a buffer counts, and the rest of that buffer is
            // discarded. Returns false on timeout.
            var localTimeout = Environment.TickCount + MINUTE;

            var ackRecvd = false;

            while (!ackRecvd && Environment.TickCount < localTimeout)
            {
                ReadBuffer();

                if (_bufferRead.Length == 0) continue;
                
                foreach (byte b in _bufferRead)
                {
                    char data = (char)b;

                    if (data != VERIFONE_VX_ACK) continue;
                    ackRecvd = true;
                    break;
                }
            }        

            return ackRecvd;
        }

        protected abstract string ReadResponse(int READ_TIMEOUT);
        
        #region Public Methods Abstract

        /// <summary>
        /// Implementação da Assinatura Digital solicitada pelo Terminal.
        /// https://nav.vfisit.com/env/hdw/prod/hardware/vx_500_series/doc/6_3_0_Communications_Command_Guide.pdf | Página 63
        /// </summary>
        protected abstract void ReadResponseMaintenanceMode();

        protected abstract bool GetStatus(bool onlyActivate = false);

        protected abstract bool Idle();

        /// <summary>
        /// Implementação da comanda GS04 - Trata a resposta da comanda de retomar operação
        /// https://nav.vfisit.com/env/hdw/prod/hardware/vx_500_series/doc/6_3_0_Communications_Command_Guide-us_40-20757-004_a.pdf | Página 66
        /// </summary>
        /// <param name="response"></param>
        protected abstract void ReadResponseOpenPeriod(PeriodResponse response);
        

        protected virtual void ReadResponseCardValidationEntryMode()
        {
            
        }

        protected virtual void ReadResponseTransactionValidationPinPad()
        {
            
        }

        protected virtual void ReadResponsePaymentModeSelection()
        {
            
        }

        protected virtual void ReadResponsePinInput()
        {
            
        }

        protected virtual void ReadResponsePinPad()
        {
        
        }

        protected virtual void ReadResponseEmvPinInput()
        {
            
        }

        protected virtual void ReadResponseEmvPinPad()
        {
        
        }

        protected virtual void ReadResponseSendDialogMessage()
        {
            
        }

        protected virtual void ReadResponseReadGPRS()
        {
            
        }

        protected virtual void ReadPaymentResponseGS06(PaymentResponse paymentResponse)
        {
            
        }

        /// <summary>
        /// Implementação da remoção do cartão solicitado pelo Terminal.
        /// https://nav.vfisit.com/env/hdw/prod/hardware/vx_500_series/doc/6_3_0_Communications_Command_Guide-us_40-20757-004_a.pdf | Página 63
        /// </summary>
        protected virtual void ReadResponseCardRemoval()
        {
            
        }

        protected virtual int ReadCardType()
        {
            return -1;
        }

        protected virtual void ReadResponseSupervisorMode()
        {
            
        }

        protected abstract bool ReadIdleResponse(BasicResponse response);

        #endregion

    }
}
