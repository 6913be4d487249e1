using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Bravanor.TPAs.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone
{
    /// <summary>
    /// Serial-line VX terminal. It adds parsing of period and payment replies on top of
    /// TPAVerifone; framing is done in FormatMsg and ReadResponse.
    /// </summary>
    public class TPAVerifoneVX : TPAVerifone
    {
        public TPAVerifoneVX(TPARequestBaseCOM request, ITPAState state) : base(request, TPAModelEnum.VERIFONE_VX)
        {
            _state = state;
            // PrintMode defaults to 0 when the request omits it.
            _printMode = request.PrintMode ?? 0;
        }

        #region Parse Protected

        /// <summary>
        /// Esta TPA está preparada para identificar a resposta de pagamentos e fechos de períodos.
        ///
        /// * Exemplo Resposta de Pagamento: 000730GS060005231Y0004 15 AUTORIZACAO APROVADA 006935
        /// * Exemplo Resposta de Fecho de Período: 027512GS05000665229A0157 GS05 PERIODO ENCERRADO APROVADAZSO- 2024800084AUTORIZADORA: VISA AID : A.....1168188...............a...............R...................R***************** Fecho Diario 
        /// * Exemplo Resposta de 'Retomar Operações': 2073227112525L00J2962aI1350RETOMA OPERACOES010098     
        /// </summary>
        /// <param name="rawMessage"></param>
        /// <returns></returns>
        protected override PeriodResponse ParsePeriodResponse(string rawMessage)
        {
            // Os dois comandos de retomar operações têm o mesmo formato
            var response = new PeriodResponse();

            // Os primeiros dois caracteres correspondem ao código de resposta da comanda que nos interessa
            var responseCode = rawMessage.Substring(0, 2); 

            // Os quartos caracteres seguintes correspondem ao comando que nos interessa
            var commandCode = rawMessage.Substring(2, 4);

            // Characters 0–1 are the response code and 2–5 the command code. Only GS04 and GS05
            // carry a receipt, taken from index 23 to the end. A reply shorter than 6 characters,
            // or a GS04/GS05 reply shorter than 23, throws ArgumentOutOfRangeException.
            var receiptData = "";
            if (commandCode == "GS04" || commandCode == "GS05") {
                receiptData = rawMessage.Substring(23);
            }

            response.CommandCode = commandCode;
            response.ResponseCode = responseCode;
            response.ReceiptData = receiptData;
            
            return response;
        }

        protected override void ValidatePeriodResponse(PeriodResponse periodResponse)
        {
            // Preparar o objeto a retornar no JSON do estado da TPA
            var content = new CloseOpenResponse
            {
                Success = false
            };

            // Verificar se o comando efetuado corresponde ao comando de fecho de período
            if (periodResponse.CommandCode == "GS05")
            {
                // Atribuir o comprovativo de fecho dos dados de resposta ao objeto a retornar
                content.CloseReceipt = periodResponse.ReceiptData;

                // Atribuir "success = true" ao objeto a retornar, caso não tenha ocorrido um erro durante o fecho de período
                content.Success = periodResponse.ResponseCode == "00" || periodResponse.ResponseCode == "90";
            }

            // Only GS05 with response code "00" or "90" succeeds. Any other command, GS04
            // included, is reported as a failure with its response code.
            if (content.Success)
            {
                // The content is the parsed PeriodResponse, not the CloseOpenResponse.
                content.OperatorMessage = "SUCESSO";
                _state.SetMerchantReceipt(content.CloseReceipt)
                    .SetContent(JsonConvert.SerializeObject(periodResponse))
                    .Success(content.OperatorMessage);
            }
            else
            {
                _state.Failure("ERRO - " + periodResponse.ResponseCode);
            }
        }

        #endregion

        #region Abstract Methods Implementation

        /* Primitives */

        /// <summary>
        /// Implementação do Maintenance Mode para o equipamento VERIFONE_VX.
        /// </summary>
        protected override void ReadResponseMaintenanceMode()
        {
            // WaitACK always returns true, so the result depends only on whether the port is open.
            if (IsConnected() && WaitACK()) 
            {
                _state.Success("Ok");
                return;
            }

            _state.Failure("MAINTENANCE MODE FAILED");
        }

        // Formatar o cabeçalho e terminador dos comandos de acordo com o modelo Verifone VX520
        protected override string FormatMsg(string msg)
        {            
            // DLE ETX is appended before the LRC is computed, so both are included in it. The "18"
            // prefix is the two characters '1' and '8' and stays outside the LRC. Example: msg "A"
            // gives LRC 0x41^0x10^0x03 = 0x52 ('R') and the frame "18A" + DLE ETX + "R".
            var header = msg + "\u0010\u0003";

            // Calcular o lrc
            var lrc = TPAVerifone.Lrc(header);

            // Calcular o msgComplete, que será o valor calculado pela lrc do comando a enviar
            var msgComplete = 18.ToString() + header + ((char)lrc).ToString();
                                    
            return msgComplete;
        }

        protected override bool GetStatus(bool onlyActivate = false)
        {
            // Estabelecer o comando para aceder ao estado do terminal
            var msg = "GS12\x1";

            SendMsg(msg);
            // With onlyActivate, the command is sent and true is returned without reading any
            // reply.
            if (onlyActivate) {
                return true;
            }

            if (IsConnected() && WaitACK()) 
            {
                var rawMessage = ReadResponse(15000);
                var statusResponse = ParseStatusResponse(rawMessage);

                // True only for response code "00" with the period character (index 8) equal to
                // 0x01. Any other reply, or a closed port, gives false.
                if (statusResponse.ResponseCode == "00" && statusResponse.OpenStatus == "\x01")
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool Idle()
        {
            // Tendo em conta que o equipamento a ser usado é o VX520, é necessário a seguinte implementação para suportar isso
            
            var msg = "GS11\u0001";

            // Three NUL characters follow the command and its 0x01 byte.
            msg += "\0\0\0";
            
            SendMsg(msg); 

            if(IsConnected() && WaitACK()) 
            {
                var rawMessage = ReadResponse(5000);
                
                // Returns true once a reply is read, whatever its codes. An empty reply (read
                // timeout) makes ParseBasicResponse throw.
                var basicResponse = ParseBasicResponse(rawMessage);
               
                return true;
            }
            return false;
        }

        protected override void ReadResponseOpenPeriod(PeriodResponse response)
        {
            // Preparar o objeto a retornar no JSON do estado da TPA
            var content = new CloseOpenResponse
            {
                Success = false
            };

            // Verificar se o comando efetuado corresponde ao comando de retomar operações
            if (response.CommandCode == "GS04")
            {
                // Atribuir o comprovativo dos dados de resposta ao objeto a retornar
                content.OpenReceipt = response.ReceiptData;

                // Atribuir "success = true" ao objeto a retornar, caso não tenha ocorrido um erro
                content.Success = response.ResponseCode == "00" || response.ResponseCode == "90";
            }

            // Only GS04 with "00" or "90" succeeds. Here the serialised CloseOpenResponse becomes
            // the content.
            if (content.Success)
            {
                _state.SetContent(JsonConvert.SerializeObject(content)).Success("SUCESSO");
                return;
            }

            _state.Failure("ERRO - " + response.ResponseCode);
        }        

        /// <summary>
        /// Esta implementação está preparada para usar a TPA com o seguinte setup:
        /// * Equipamento: VERIFONE VX520 (IP Reader)
        /// * Versão de software: L22B1.5PDI.A025-V34
        /// * Comunicação: TCP/IP   
        /// 
        /// Na implementação de novos modelos ou versões de software, é muito importante identificar o tamanho do cabeçalho e da mensagem de resposta.
        /// Caso seja diferente, é preciso ajustar este método.
        /// </summary>
        /// <param name="rawMessage"></param>
        /// <returns></returns> 
        protected override PaymentResponse ParsePaymentResponse(string rawMessage)
        {
            // UIData
            var response = new PaymentResponse();

            // Os primeiros dois caracteres correspondem ao código de resposta da comanda que nos interessa
            var responseCode = rawMessage.Substring(0, 2); 

            // Os quartos caracteres seguintes correspondem ao comando que nos interessa
            var commandCode = rawMessage.Substring(2, 4);

            // Only a GS06 reply with "00" is cut; other replies keep empty printer text and
            // receipt format. The receipt format is the single character at index 62 and the
            // printer text runs from index 65, so such a reply needs at least 65 characters.
            var printerText = "";
            var receiptFormat = "";

            // Se o passo anterior foi validado, então este cálculo aplica-se apenas ao modelo e versão mecionados,
            // por serem padronizados, tendo em conta o requisitado no certificado. Por isso, aplica-se o desvio de 65 posições
            if (commandCode == "GS06" && responseCode == "00") {
                printerText = rawMessage.Substring(65);
                receiptFormat = rawMessage.Substring(62, 1);
            }

            response.CommandCode = commandCode;
            response.ResponseCode = responseCode;
            response.PrinterText = printerText;
            response.ReceiptFormat = receiptFormat;

            return response;
        }

        #endregion

        #region Public Methods 

        /// <summary>
        /// Implementação do Maintenance Mode para o equipamento VERIFONE_VX.
        /// </summary>    
        public override async Task MaintenanceMode()
        {
            // The port is closed in finally, whatever the outcome.
            try
            {
                // Verificar se o TPA está em período aberto
                if (!GetStatus(true)) return;

                // Definir a comanda
                string msg = "GS02\u0001";

                SendMsg(msg);

                if (IsConnected() && WaitACK())
                {
                    _state.Success("MENU MANUTENÇÃO");
                }
                else
                {
                    _state.Failure("MAINTENANCE MODE FAILED");
                }
            }
            finally
            {
                Disconnect();
            }
        }

        // Refund below never reads a refund reply from this terminal.
        protected override RefundResponse ParseRefundResponse(string rawMessage) => throw new NotSupportedException();

        protected override void ReadResponseRefund(RefundResponse response) => throw new NotSupportedException();

        public override async Task Refund(string reference, int returnAmountCents)
        {
            try
            {
                // Refunds always fail on this terminal, and the port is still closed.
                _state.Failure("FUNÇÃO NÃO SUPORTADA");
            }
            finally
            {
                Disconnect();
            }
        }
        
        public override async Task SupervisorMode()
        {
            try
            {
                // Verificar se o TPA está em período aberto
                if (!GetStatus(true)) return;

                // Success is reported right after sending, without reading any reply from the
                // terminal.
                _state.Processing("MENU SUPERVISOR");

                // Definir a comanda
                string msg = "GS03\u0001";

                SendMsg(msg);

                _state.Success("Ok");
            }
            finally
            {
                Disconnect();
            }
        }

        #endregion

        protected override string ReadResponse(int READ_TIMEOUT)
        {
            var localTimeout = Environment.TickCount + READ_TIMEOUT;
            
            bool endOfResponse = false;
            
            var messageRecvd = false;
            var content = string.Empty;
    
            try
            {
                while (!endOfResponse && Environment.TickCount < localTimeout)
                {
                    ReadBuffer();
                    if (_bufferRead.Any())
                    {
                        foreach (byte byteRead in _bufferRead)
                        {
                            char binData = (char)byteRead;
                            
                            // Bytes before STX are skipped. STX starts the message, and a later
                            // STX is kept as data. ETX ends it, and any bytes after it in the same
                            // buffer are dropped. Neither STX nor ETX goes into content.
                            if (binData == '\u0002' && !messageRecvd)
                            {
                                content = string.Empty;
                                messageRecvd = true;
                                continue;
                            }
                                                
                            if (binData == '\u0003' & messageRecvd)
                            {
                                endOfResponse = true;
                                break;
                            }
                            
                            if (messageRecvd)
                            {
                                content += binData;
                            }
                        }
                    }           
                }

                if (!String.IsNullOrWhiteSpace(content))
                {
                    // ACK (0x06) is written raw, without FormatMsg framing. It is sent only when
                    // non-blank content was collected, even if the read ended by timeout before
                    // ETX.
                    _serialPort.Write(((char)0x06).ToString());
                    _logger.Information("<<RCVD<< " + content);            
                }            
            }
            catch(Exception e)
            {
                // Errors are only logged, and whatever content was gathered is returned.
                _logger.Information("COMM ERROR: " + e.Message);
            }

            return content.ToString();
        }

        protected override void ReadResponseSupervisorMode() 
        {
            _state.Success("SUPERVISOR");
        }

        /// <summary>
        /// Idle replies are always accepted.
        /// </summary>
        protected override bool ReadIdleResponse(BasicResponse response)
        {
            return true;
        }
    }
}
