/*
 * Drives an Ingenico payment terminal over the serial port inherited from BaseCOMTPA. Each
 * outgoing command is framed as STX, text, ETX and an XOR check byte, and ReadResponse strips that
 * framing from each reply and answers it with ACK. Purchase, Refund and the period operations
 * share one pattern: a status request, the command, a wait for the terminal's ACK, then a loop
 * that reads replies with 100 ms pauses, routes M001 display text and M004 receipts to the shared
 * ITPAState, and stops on a final code, M00E or a silence deadline. A purchase that reaches M025
 * hands control to Confirm, which answers the terminal and waits for the approval code,
 * reconnecting through DoRecoveryMode when the link stalls. Results reach callers only through
 * ITPAState calls, and most operations disconnect in a finally block.
 */
using Serilog;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Ingenico
{
    public class TPAIngenico : BaseCOMTPA
    {
        public TPAIngenico(TPARequestBaseCOM request, ITPAState state) : base(request, TPAModelEnum.INGENICO)
        {
            _state = state;

            // A request without a print mode gets 0. The mode is part of the status command, and
            // in Confirm only mode 1 waits for the M005 reply after a reconnect.
            _printMode = request.PrintMode.HasValue ? request.PrintMode.Value : 0;
        }


        #region Functions
        /// <summary>
        /// Confirma a operação corrente
        /// </summary>
        /// <param name="success">Indica se a operação estava correctamente efectuada para confirmar em caso de sucesso ou cancelar em caso de erro.</param>
        /// <param name="forcePrintMerchantReceipt">
        /// True: Força a impressão do talão do comerciante.
        /// False: Respeita a configuração do TPA que na maior parte dos casos é a reimpressão do talão do comerciante.
        /// </param>
        /// <returns></returns>
        private ConfirmResponse Confirm(bool success, bool forcePrintMerchantReceipt)
        {
            ConfirmResponse result = new ConfirmResponse();
            // The confirmation is M025, version 00, then 0 to accept or 1 to cancel, because
            // Convert.ToInt32(!success) turns true into 0; Confirm(true, ...) therefore sends
            // "M025000".
            SendMsg("M025" + "00" + Convert.ToInt32(!success).ToString());
            if (IsConnected() && WaitACK())
            {
                bool waitResponse=true;
                // Five-minute deadline (300000 ms), moved forward each time a reply arrives, so it
                // measures silence rather than the total length of the exchange.
                int time = Environment.TickCount + 300000;
                string responseCode = string.Empty;
                string responseComputer = string.Empty;
                while (waitResponse && Environment.TickCount < time)
                {
                    string response = ReadResponse(300000);
                    if (!string.IsNullOrEmpty(response))
                    {
                        time = Environment.TickCount + 300000;
                        // The four-character id at the start of every reply selects which of the
                        // blocks below handle it.
                        responseCode = response.Substring(0, 4);
                        if (responseCode == "M001")
                        {
                            ParseM001Response(response);
                        }
                        if (responseCode == "M004")
                        {
                            M004Response m004 = ParseM004Response(response);
                            // Type 01 is the merchant receipt and 02 the customer receipt.
                            // ParseM004Response has already copied the text into the state; this
                            // keeps a copy on the result for the success test at the end.
                            if (!string.IsNullOrWhiteSpace(m004.PrinterText) && m004.ReceiptType == "01")
                                result.MerchantReceipt = m004.PrinterText;
                            else if (!string.IsNullOrWhiteSpace(m004.PrinterText) && m004.ReceiptType == "02")
                                result.CustomerReceipt = m004.PrinterText;
                        }
                        if (responseCode == "P151" || responseCode == "P251" || responseCode == "P155" || responseCode == "P051")
                        {
                            // Final replies carry a three-digit result code at offsets 10–12 and a
                            // 16-character operator message at 13–28. P155 is the one code marked
                            // as contactless.
                            responseComputer = response.Substring(10, 3);
                            result.OperatorMessage = response.Substring(13, 16);
                            result.IsContactless = responseCode== "P155";
                            _state.Processing(result.OperatorMessage);
                        }

                        // P051 and M00E also end the wait, but only P151, P251 and P155 can count
                        // as approved in the final test.
                        if (responseCode == "P151" || responseCode == "P251" ||
                            responseCode == "P155" || responseCode == "P051"
                            || responseCode=="M00E")
                            waitResponse = false;
                    }
                    else
                    {
                        // An empty read clears the code, so on this pass the recovery test below
                        // depends only on the deadline.
                        responseCode = string.Empty;
                    }

                    // Recovery runs when reads stay silent past the deadline, or the terminal
                    // sends M011, before any final reply. A failed first reconnect is followed by
                    // an operator prompt, a 2 s pause and a second attempt.
                    if ((Environment.TickCount > time || responseCode== "M011") && waitResponse)
                    {
                        DoRecoveryMode();

                        if (IsConnected())
                        {
                            result.CustomerReceipt = string.Empty;
                            result.MerchantReceipt = string.Empty;

                            _state.Processing("LIGAÇÃO RESTABELECIDA.\n\nSERÁ IMPRESSO O ÚLTIMO TALÃO PARA CONFIRMAÇÃO DO PAGAMENTO");


                            // After a reconnect the terminal gets M005 with option 05. With print
                            // mode 1 the code waits up to 60 s for the M005 reply, and
                            // WaitResponse passes any M004 receipt it meets to the state.
                            SendMsg("M005" + "05");

                            if (IsConnected() && WaitACK() && _printMode == 1)
                                WaitResponse("M005", 60000);
                        }
                        else
                        {
                            _state.Processing("SEM LIGAÇÃO AO TPA\nDESLIGUE O CABO E VOLTE A LIGAR.\n\nPRESSIONE OK PARA CONTINUAR");

                            Thread.Sleep(2000);

                            DoRecoveryMode();

                            if (IsConnected())
                            {
                                result.CustomerReceipt = string.Empty;
                                result.MerchantReceipt = string.Empty;

                                _state.SetCustomerReceipt(string.Empty)
                                    .SetMerchantReceipt(string.Empty)
                                    .Processing("LIGAÇÃO RESTABELECIDA.\n\nSERÁ IMPRESSO O ÚLTIMO TALÃO PARA CONFIRMAÇÃO DO PAGAMENTO");


                                SendMsg("M005" + "05");

                                if (IsConnected() && WaitACK() && _printMode == 1)
                                    WaitResponse("M005", 60000);
                            }
                            else
                            {
                                // Both reconnect attempts failed. Receipts are cleared in the
                                // state and in the result, and the loop ends with no approving
                                // code, so Success comes out false.
                                _state.SetCustomerReceipt(string.Empty)
                                    .SetMerchantReceipt(string.Empty)
                                    .Processing("IMPOSSÍVEL RESTABELECER A LIGAÇÃO\n\nOPERAÇÃO ABORTADA");

                                result.CustomerReceipt = string.Empty;
                                result.MerchantReceipt = string.Empty;

                                waitResponse = false;
                            }
                        }

                        // After a successful reconnect the loop also ends here with empty
                        // receipts. The code read last is M011 or empty, so Confirm reports no
                        // success after any recovery, and receipts printed during the M005 wait
                        // reach only the state.
                        if (IsConnected() & waitResponse)
                        {
                            result.CustomerReceipt = string.Empty;
                            result.MerchantReceipt = string.Empty;
                            waitResponse = false;
                        }
                    }

                    Thread.Sleep(100);
                }

                // Approval needs a P151, P251 or P155 reply with result 000; a P051 makes the
                // first half false even with 000. The second half compares the collected receipt
                // fields with the empty string.
                result.Success = ((responseCode == "P151" || responseCode == "P251" ||
                         responseCode == "P155") && responseComputer == "000") || (result.MerchantReceipt != "" || result.CustomerReceipt != "");
                // Only on success does the state receive both receipts and the terminal's operator
                // message from Confirm.
                if (result.Success)
                    _state.SetMerchantReceipt(result.MerchantReceipt)
                        .SetCustomerReceipt(result.CustomerReceipt)
                        .Success(result.OperatorMessage);
            }

            return result;
        }

        #region Encode/Decode

        /// <summary>
        /// Builds a period open or close result. Like the other parsers it reads the message id
        /// at offset 0.
        /// </summary>
        private CloseOpenResponse ParsePeriodResponse(string rawMessage, string printerText)
        {
            CloseOpenResponse result = new CloseOpenResponse();
            string responseCode = string.Empty;
            string responseMessage = string.Empty;
            int totalTransactions = 0;
            decimal totalAmount = 0;
            decimal totalCommission = 0;

            // The lists start empty, so callers get non-null lists even for replies without detail
            // blocks.
            result.Transactions = new System.Collections.Generic.List<Transaction>();
            result.Contracts = new System.Collections.Generic.List<Contract>();

            //Set object code and response code in response object
            var idMessage = rawMessage.Substring(0, 4);

            // These five ids share a layout with the result code at 10–12 and the operator message
            // at 13–28. Any other id leaves both empty.
            if (idMessage == "P101" || idMessage == "P001" || idMessage == "P102" || idMessage == "P142" || idMessage == "P042")
            {
                responseCode = rawMessage.Substring(10, 3);
                responseMessage = rawMessage.Substring(13, 16);
            }

            // Only a P142 with result 000 carries the period summary. The terminal id sits at
            // 29–36, followed by three 3-character counters for the period, transaction and
            // message numbers at 37–45.
            if ((idMessage == "P142") && (responseCode == "000"))
            {
                result.NumPeriod = rawMessage.Substring(37, 3);
                result.NumTrx = rawMessage.Substring(40, 3);
                result.NumMsg = rawMessage.Substring(43, 3);

                result.IdTPA = rawMessage.Substring(29, 8);

                // The detail blocks are only present when the flag character at offset 46 is '1'.
                if (rawMessage[46] == '1')
                {
                    // Two 2-digit counts at 97–100 say how many transaction and contract blocks
                    // follow from offset 101. int.Parse throws on non-digits, and Substring throws
                    // if the blocks run past the end of rawMessage.
                    int numberDescrTransaction = int.Parse(rawMessage.Substring(97, 2));
                    int numberDescrContracts = int.Parse(rawMessage.Substring(99, 2));

                    result.Transactions = new System.Collections.Generic.List<Transaction>();
                    for (int i = 0; i < numberDescrTransaction; i++)
                    {
                        // Each transaction block is 23 characters: a 10-character description, a
                        // 3-digit count and a 10-digit amount. The second block starts at 101 + 23
                        // = 124.
                        int pos = 101 + i * 23;

                        Transaction transaction = new Transaction()
                        {
                            Description = rawMessage.Substring(pos, 10),
                            TotalTransactions = int.Parse(rawMessage.Substring(pos + 10, 3)),

                            AmountTotal = decimal.Parse(rawMessage.Substring(pos + 13, 10))
                        };

                        result.Transactions.Add(transaction);

                        totalTransactions+= transaction.TotalTransactions;
                    }

                    result.Contracts = new System.Collections.Generic.List<Contract>();

                    for (int i = 0; i < numberDescrContracts; i++)
                    {
                        // Contract blocks come after all the transaction blocks and are 33
                        // characters each. With 2 transactions the first contract starts at 101 +
                        // 46 = 147.
                        int pos = 101 + (23*numberDescrTransaction) + (i * 33);

                        // A contract block holds a 10-character description, a 3-digit count, a
                        // sign and a 10-digit amount, then a sign and an 8-digit commission. For a
                        // first contract at 147: description 147–156, count 157–159, sign 160,
                        // amount 161–170, sign 171, commission 172–179. Only '-' makes a value
                        // negative.
                        var amount = rawMessage[pos + 13] == '-'
                            ? decimal.Parse(rawMessage.Substring(pos + 14, 10)) * -1
                            : decimal.Parse(rawMessage.Substring(pos + 14, 10));

                        var commission = rawMessage[pos + 24] == '-'
                            ? decimal.Parse(rawMessage.Substring(pos + 25, 8)) * -1
                            : decimal.Parse(rawMessage.Substring(pos + 25, 8));

                        Contract contract = new Contract()
                        {
                            Description = rawMessage.Substring(pos, 10),
                            TotalTransactions = int.Parse(rawMessage.Substring(pos + 10, 3)),

                            TotalAmount = amount,

                            TotalComission = commission
                        };

                        result.Contracts.Add(contract);
                    }

                    // The amount and commission totals add up contract blocks only, and
                    // totalTransactions adds the contract counts on top of the transaction-block
                    // counts summed above.
                    foreach (Contract j in result.Contracts)
                    {
                        totalTransactions += j.TotalTransactions;
                        totalCommission += j.TotalComission;
                        totalAmount += j.TotalAmount;
                    }
                }
            }

            // The printer text must contain CREDITOS DIFERIDOS with TPA DESATIVADO after it. If
            // the first is missing, IndexOf is called with a start of -1 and throws. If the second
            // is missing, Substring gets a negative length and throws.
            if (!string.IsNullOrWhiteSpace(printerText))
            {
                // Find leading Terminal
                var label = "CREDITOS DIFERIDOS";
                var tpaLeading = "TPA DESATIVADO";

                var indexLabel = printerText.IndexOf(label);
                var indexTpaLeading = printerText.IndexOf(tpaLeading, indexLabel);
                string pData = printerText.Substring(indexLabel, indexTpaLeading - indexLabel);
                string[] rows = pData.Split('\n');

                string tempTitle = string.Empty, tempSpecie = string.Empty, tempCommission = string.Empty;
                // Rows are gathered in threes. The first row longer than 15 characters after
                // trimming becomes the title, and the next rows containing VALOR and DESC.: supply
                // the amount and the commission. A contract is added as soon as all three are set,
                // and the temps are cleared for the next group.
                foreach (string row in rows)
                {
                    // Erase L_Label
                    if (row.Contains(label))
                        continue;
                    else if (tempTitle == string.Empty && row.Trim().Length > 15)
                        tempTitle = row;
                    else if (tempTitle != string.Empty && row.Contains("VALOR"))
                        tempSpecie = row;
                    else if (tempTitle != string.Empty && row.Contains("DESC.:"))
                        tempCommission = row;

                    if (tempTitle != string.Empty && tempSpecie != string.Empty && tempCommission != string.Empty)
                    {
                        // Read and clear string values
                        string title = tempTitle.Substring(0, tempTitle.Length - 3).Trim();
                        string qty = tempTitle.Substring(tempTitle.Length - 3, 3).Trim();
                        string amountc = tempSpecie.Substring(0, tempSpecie.IndexOf('+')).Replace("VALOR", "").Trim();
                        string comission = tempCommission.Substring(0, tempCommission.IndexOf('+')).Replace("DESC.:", "").Trim();

                        // Convert results
                        var amount = decimal.Parse(amountc) * 100;
                        var commiss = decimal.Parse(comission) * 100;

                        // Add Contract
                        Contract contract = new Contract()
                        {
                            Description = title,
                            TotalTransactions = int.Parse(qty),

                            TotalAmount = amount,

                            TotalComission = commiss
                        };

                        result.Contracts ??= new System.Collections.Generic.List<Contract>();
                        result.Contracts.Add(contract);

                        // Prep temps for next parse
                        tempTitle = string.Empty;
                        tempSpecie = string.Empty;
                        tempCommission = string.Empty;
                    }
                }
            }

            result.CommandCode = idMessage;
            result.ResponseCode = responseCode;
            result.OperatorMessage = responseMessage;

            // Totals are formatted with the current culture. They stay "0" when no contract blocks
            // were parsed from the raw message, because contracts taken from printer text do not
            // feed them.
            result.TotalCommission = totalCommission.ToString();
            result.TotalAmount = totalAmount.ToString();

            return result;
        }

        private StatusResponse ParseStatusResponse(string rawMessage)
        {
            // An M000 reply carries the result code at 4–6, a 16-character message, a 20-character
            // profile description and a one-character POS status at 43. All fields are assigned
            // only after every Substring succeeds. A short or null message therefore returns an
            // empty result, which GetStatus treats as out of service.
            var result = new StatusResponse();
            try
            {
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

        private M001Response ParseM001Response(string response)
        {
            // Takes the 16-character display text at 7–22 and shows it through the state's
            // Processing call. Every reply loop here uses this to keep the operator display
            // current while the terminal asks for card actions.
            M001Response result = new M001Response();
            if (string.IsNullOrWhiteSpace(response))
            {
                return result;
            }

            string idMessage = response.Substring(0, 4);
            //Display
            if (idMessage == "M001")
            {
                result.CommandCode = response.Substring(0, 4);
                result.ResponseCode = response.Substring(4, 3);
                result.DisplayText = response.Substring(7, 16);
            }

            _state.Processing(result.DisplayText);
            return result;
        }

        private M004Response ParseM004Response(string response)
        {
            // The receipt type is the two characters at 4–5, and the text is everything from
            // offset 6.
            M004Response result = new M004Response();
            if (string.IsNullOrWhiteSpace(response))
            {
                return result;
            }

            string idMessage = response.Substring(0, 4);
            //Print
            if (idMessage == "M004")
            {
                result.CommandCode = response.Substring(0, 4);
                result.ReceiptType = response.Substring(4, 2);
                result.PrinterText = response.Substring(6);
            }

            if (!string.IsNullOrWhiteSpace(result.PrinterText))
            {
                // Type 01 is stored as the merchant receipt and 02 as the customer receipt; any
                // other type only triggers the ACCEPTED message. The 1000-character threshold
                // below only chooses which log line is written.
                switch (result.ReceiptType)
                {
                    case "01":
                        _state.SetMerchantReceipt(result.PrinterText);
                        break;
                    case "02":
                        _state.SetCustomerReceipt(result.PrinterText);
                        break;
                }

                _state.Processing("ACCEPTED");

                if (result.PrinterText.Length < 1000)
                    _logger.Information("::PRINTER:: Final message received");
                else
                    _logger.Information("::PRINTER:: Add intermediate message to print buffer.");
            }

            return result;
        }

        private static M025Response ParseM025Response(string rawMessage)
        {
            // Splits an M025 confirmation request into fixed fields ending with an 8-character
            // amount at 42–49. A non-blank reply shorter than 50 characters therefore throws from
            // Substring, and that exception is not caught here.
            M025Response result = new M025Response();
            if (string.IsNullOrWhiteSpace(rawMessage))
            {
                return result;
            }

            var id = rawMessage.Substring(0, 4);

            if (id == "M025")
            {
                result.CommandCode = id;
                result.CommandVersion = rawMessage.Substring(4, 2);
                result.ControlNumber = rawMessage.Substring(6, 3);
                result.OriginalMessageCode = rawMessage.Substring(9, 4);
                result.PosIdentification = rawMessage.Substring(13, 8);
                result.AccountPeriodNumber = rawMessage.Substring(21, 3);
                result.TransactionSequenceNumber = rawMessage.Substring(24, 3);
                result.ReceiptFormat = rawMessage.Substring(27, 1);
                result.ResponseDateTime = rawMessage.Substring(28, 14);
                result.Amount = rawMessage.Substring(42, 8);

            }

            return result;
        }

        #endregion

        /// <summary>
        /// Espera uma resposta por mensagens do TPA por um determinado periodo de tempo tendo em vista um comando
        /// </summary>
        /// <param name="RCOD">Código do comando que corresponde a resposta esperada.</param>
        /// <param name="WAITFOR">Tempo em milisegundos máximo a aguardar pela resposta.</param>
        /// <returns>Resposta do TPA ao comando enviado</returns>
        private string WaitResponse(string RCOD, int WAITFOR)
        {
            // Reads through ReadResponse(5000) until a reply with the wanted id arrives or WAITFOR
            // ms have passed. It returns the last read, which after a timeout can be empty or a
            // message with another id. idMessage keeps the id of the last non-empty reply, so an
            // empty read does not undo a match.
            var time = Environment.TickCount + WAITFOR;
            string response = string.Empty;
            string idMessage = string.Empty;

            do
            {
                response = ReadResponse(5000);

                if (!string.IsNullOrWhiteSpace(response))
                {
                    idMessage = response.Substring(0, 4);
                    _logger.Information("::WaitResponse:: " + response);

                    if (idMessage == "M004")
                    {
                        ParseM004Response(response);
                    }
                }
            } while (idMessage != RCOD && Environment.TickCount < time);

            return response;
        }

        /// <summary>
        /// Volta a ligar a porta de comunicação com o TPA.
        /// </summary>
        private void DoRecoveryMode()
        {
            // Pauses 2 s before and after Connect. Callers check IsConnected afterwards, because
            // no result is returned.
            _state.Processing("A RESTABELECER LIGAÇÃO...");

            Thread.Sleep(2000);

            Connect();

            Thread.Sleep(2000);
        }

        #endregion


        #region Operations

        private static byte Lrc(string s)
        {
            // XOR of the low byte of every character. FormatMsg passes the text with ETX appended,
            // so for "A" the check byte is 0x41 XOR 0x03 = 0x42. STX is not included.
            byte lrc = 0;

            var x = s;
            foreach (var c in x)
                lrc ^= (byte)c;
            return lrc;
        }


        protected override string ReadResponse(int READ_TIMEOUT)
        {
            string response = string.Empty;
            bool messageStarted = false;
            _logger.Information("<<RCVD_START<<");

            try
            {
                // A dropped link is reconnected before reading, so a call made while the port was
                // down can return empty if nothing has been buffered yet.
                if (!IsConnected())
                {
                    response = string.Empty;

                    messageStarted = false;

                    Connect();
                }

                if (_serialPort.DataBits > 0)
                {
                    // ReadBuffer fills _bufferRead. The scan ignores bytes before the first STX,
                    // collects bytes up to the next ETX, and drops the ETX and everything after
                    // it, including the LRC byte. A later STX inside the message is kept as text,
                    // and with no ETX the partial text is still returned.
                    ReadBuffer();

                    if (_bufferRead.Any())
                    {
                        foreach (var x in _bufferRead)
                        {
                            var c = (char)x;
                            if (c == '\u0002' && !messageStarted)
                            {
                                response = string.Empty;
                                messageStarted = true;
                            }
                            else
                            {
                                if (c == '\u0003' && messageStarted)
                                {
                                    break;
                                }

                                if (messageStarted)
                                {
                                    response += c;
                                }
                            }
                        }
                    }
                }



                // Any non-empty text, complete or not, is acknowledged with ACK (0x06) before it
                // is returned.
                if (!string.IsNullOrEmpty(response))
                {
                    _logger.Information(">>SEND_ACK>>");
                    _serialPort.Write('\u0006'.ToString());

                    _logger.Information("<<RCVD_FINISH<< " + response);
                }
            }
            catch
            {
                // Exceptions end in a log line and a 1 s pause. Whatever was collected so far is
                // returned, so callers see an empty or partial string instead of an error.
                _logger.Information("<<RCVD_EXCEPTION<<");
                Thread.Sleep(1000);
            }

            return response;
        }
        protected override string FormatMsg(string msg)
        {
            // The resulting frame is STX, the message, ETX, then the check byte computed over the
            // message and ETX.
            var content = $"{msg}{'\u0003'}";
            // envolver a mensagem com os caracteres de controlo e computar os checksum LRC
            return $"{'\u0002'}{content}{(char)Lrc(content)}";
        }

        protected override bool GetStatus(bool onlyActivate = false)
        {
            bool success = false;

            // The status request is M00005 KK02 00, the print mode digit, then 0. With print mode
            // 1 it reads "M00005KK020010".
            SendMsg("M00005" + "KK02" + "00" + _printMode.ToString() + "0");

            Thread.Sleep(1000);
            // With onlyActivate the reply is not read, and true is returned whenever the send did
            // not throw.
            if (onlyActivate) return true;

            // Otherwise the terminal is in service only when the M000 reply has result 000 and POS
            // status 2. If the link is down after sending, false is returned without notifying the
            // state.
            if (IsConnected())
            {
                string response = ReadResponse(15000);
                StatusResponse status = ParseStatusResponse(response);

                success = (status.ResponseCode == "000" && status.PosStatus == "2");
                if (!success)
                {
                    _state.Failure("TPA fora de serviço");
                    _logger.Information("==NOTIFY_OUT_OF_SERVICE==");
                    return false;
                }
                _logger.Information("==NOTIFY_IN_SERVICE==");
            }

            return success;
        }

        protected override bool Idle()
        {
            return true;
        }

        /*How to interpret response info.
        * The process is simple. After executing a certain function you can expect to receive an M004 message for each receipt,in  case of the purchase function you'll receive an M004-02 message  with the customer receipt and an M004-01 message with the  merchant receipt. During the transaction you can expect to receive M001 messages which instruct you to display the indicated data in the POS display, it will indicate when to swipe a card, insert it, etc. Finally, after the transaction has ended, you'll receive an M025 message requesting confirmation of the result of the transaction. This last step is very important because finishing correctly dictates the correct processing of all credit card POS terminals.*/
        public override void Purchase(int cents)
        {
            try
            {
                // When the terminal reports it is out of service, GetStatus has already sent
                // Failure. The finally block still disconnects after this early return.
                if (!GetStatus()) return;

                SendMsg(IngenicoRequest.GetPurchaseCommand(_printMode, cents));

                if (IsConnected() && WaitACK())
                {
                    bool waitResponse = true;
                    bool success = false;
                    // Same five-minute silence deadline as Confirm, reset by each reply.
                    int time = Environment.TickCount + 300000;
                    string idMessage = string.Empty;
                    string response = string.Empty;
                    while (waitResponse && Environment.TickCount < time)
                    {
                        response = ReadResponse(300000);
                        if (!string.IsNullOrEmpty(response))
                        {
                            time = Environment.TickCount + 300000;
                            idMessage = response.Substring(0, 4);
                            if (idMessage == "M001")
                            {
                                ParseM001Response(response);
                            }

                            // M025 ends this loop because Confirm takes over reading from here.
                            // The P codes and M00E end it without a confirmation, which leaves
                            // success false.
                            if (idMessage == "M025" ||
                                idMessage == "P151" || idMessage == "P251" || idMessage == "P155" || idMessage == "P051"
                                || idMessage == "M00E")
                                waitResponse = false;


                            if (idMessage == "M025")
                            {
                                M025Response m025response = ParseM025Response(response);

                                // A ReceiptFormat other than "0" is read as a receipt that needs
                                // the customer's signature. The signature notice follows the
                                // confirmation result and is sent even when Confirm did not
                                // succeed.
                                var forcePrintMerchantReceipt = m025response.ReceiptFormat != "0";

                                ConfirmResponse confirmResponse = Confirm(true, forcePrintMerchantReceipt);
                                success = confirmResponse.Success;

                                if (success)
                                {
                                    _state.SetMerchantReceipt(confirmResponse.MerchantReceipt)
                                        .SetCustomerReceipt(confirmResponse.CustomerReceipt)
                                        .Success(confirmResponse.OperatorMessage);
                                }

                                if (forcePrintMerchantReceipt)
                                {
                                    _state.Success("NECESSÁRIO ASSINATURA DO CLIENTE");
                                }
                            }
                        }
                        else
                        {
                            idMessage = string.Empty;
                        }

                        // Silence past the deadline, or M011 before any final reply, reconnects
                        // the port and ends the purchase as failed with no confirmation sent.
                        if ((Environment.TickCount > time || idMessage == "M011") && waitResponse)
                        {
                            DoRecoveryMode();
                            success = false;
                            waitResponse = false;
                        }

                        Thread.Sleep(100);
                    }

                    // The state gets one more Success or Failure carrying the last raw reply,
                    // which is the M025 text when a confirmation ran, in addition to any Success
                    // already sent by Confirm.
                    if (success)
                    {
                        _state.Success(response);
                    }
                    else
                    {
                        _state.Failure(response);
                    }
                }
            }
            finally
            {
                Disconnect();
            }
        }

        public override void Refund(string reference, int returnAmountCents)
        {
            bool success = false; ;
            // The status exchange happens before the reference test, so an empty reference still
            // costs a status request and then returns without any state notification.
            if (!GetStatus()) return;

            if (!string.IsNullOrEmpty(reference))
            {
                SendMsg(IngenicoRequest.GetRefundCommand(reference, returnAmountCents));

                if (IsConnected() && WaitACK())
                {
                    bool waitResponse = true;
                    // This deadline is fixed at five minutes from the start and is not extended
                    // when replies arrive.
                    int time = Environment.TickCount + 300000;
                    string idMessage = string.Empty;
                    string response = string.Empty;
                    while (waitResponse && Environment.TickCount <= time)
                    {
                        response = ReadResponse(300000);
                        if (!string.IsNullOrEmpty(response))
                        {
                            // A reply shorter than four characters is used whole as the id, so
                            // Substring cannot throw here.
                            idMessage = response.Length >= 4 ? response.Substring(0, 4) : response;
                            // The result code is only read when the reply is long enough to hold
                            // it.
                            string responseComputer = response.Length >= 13 ? response.Substring(10, 3) : string.Empty;
                            if (idMessage == "M001")
                            {
                                ParseM001Response(response);
                            }
                            if (idMessage == "M004")
                            {
                                ParseM004Response(response);
                            }

                            if (idMessage == "M025")
                            {
                                // Success for a refund needs the terminal to acknowledge this
                                // confirmation and the final P161, P261 or P061 code to carry "000".
                                SendMsg("M02500" + "0");  //Confirm without prompting customer receipt printer
                                success = WaitACK();
                            }

                            if (idMessage == "P161" || idMessage == "P261" || idMessage == "P061")
                                success = success && responseComputer == "000";

                            if (idMessage == "P161" || idMessage == "P261" || idMessage == "P061" || idMessage == "M00E")
                                waitResponse = false;
                        }
                        else
                        {
                            idMessage = "";
                        }
                        Thread.Sleep(100);
                    }

                    // As in Purchase, the final notification carries the last raw reply. That
                    // reply can be empty if the deadline passed after an empty read.
                    if (success)
                    {
                        _state.Success(response);
                    }
                    else
                    {
                        _state.Failure(response);
                    }
                }
            }
        }

        /*
        6.1.2 M005 SUPERVISOR MODE

        This message enters Supervisor Mode at the POS. From this mode you can see totals for the current day/account period, print reports and perform maintenance functions. All possible functions are found on the Main Menu which is shown after Supervisor Mode has been entered.

        Supervisor Mode is the recommended state for the POS in Standby.
        Timeouts are not supervised between M005  -  M005 message exchanges. Maintenance and Account Period functions require considerable interaction with the operator.
        Usually, this message will be the last in a sequence. The next sequence can be, for example, function “Close Account Period” or “Maintenance”.
        Upon receipt, the POS responds with an ACK and display a menu to the Operator that offers a number of options.
        Once the Operator has completed the actions, the POS sends a M005 response.
        During the period between the ACK and the M005 response, the responder task shall timeout sending a M00E message to notify the extra caller task it cannot expect any more responses to the command. The POS shall wait until the Supervisor finishes the current function before sending the M00E message.
        */
        public override void SupervisorMode()
        {
            try
            {
                // GetStatus(true) sends the status request and returns true without reading the
                // reply.
                if (!GetStatus(true))
                    return;

                SendMsg("M00501");
                if (IsConnected() && WaitACK())
                {
                    string message = string.Empty;
                    _state.Processing("MENU SUPERVISOR");
                    // The loop has no overall limit and repeats 10 s waits for as long as the link
                    // stays up. The first non-empty reply, whatever its id, is reported as Success
                    // and ends the method.
                    do
                    {

                        message = WaitResponse("M005", 10000);

                        if (!string.IsNullOrEmpty(message))
                        {
                            _state.Success(message);
                            return;
                        }

                        Thread.Sleep(1000);
                    } while (string.IsNullOrEmpty(message) && IsConnected());
                }

                // Reached when the ACK does not come or the link drops before any reply.
                _state.Failure("TPA não respondeu correctamente");
            }
            finally
            {
                Disconnect();
            }
        }

        /*
        How to interpret response info.
        After completing the process you'll receive a Message P101 with the account period's number started. From this moment on the system will assign this number to each transaction it processes. Transactions are numbered in order to facilitate their control and correspond each to a debit or credit within the general process of posting movements to cardholder accounts through a local or international processing system.
        */
        public override void OpenPeriod()
        {
            try
            {

                CloseOpenResponse result = new CloseOpenResponse();
                string idMessage = string.Empty;
                result.Success = false;
                if (!GetStatus(true))
                    return;


                SendMsg("P001" + "001" + "001049782");

                if (IsConnected() && WaitACK())
                {
                    bool waitResponse = true;
                    // The deadline is an int, like the deadlines used elsewhere.
                    int time = Environment.TickCount + 60000;
                    // Sixty-second silence deadline, reset by each reply. The loop also stops as
                    // soon as the link is down.
                    while (waitResponse && IsConnected() && Environment.TickCount < time)
                    {
                        string response = ReadResponse(60000);
                        if (!string.IsNullOrEmpty(response))
                        {
                            time = Environment.TickCount + 60000;
                            idMessage = response.Substring(0, 4);
                            if (idMessage == "M001")
                            {
                                ParseM001Response(response);
                            }
                            else if (idMessage == "M004")  //Print message
                            {
                                ParseM004Response(response);
                            }
                            else if (idMessage == "P101" || idMessage == "P001" || idMessage == "P102")
                            {
                                result = ParsePeriodResponse(response, string.Empty);

                                _state.Success(result.OperatorMessage);
                            }

                            // P001 ends the wait and is parsed and reported through Success. Only
                            // P101 and P102 set result.Success, so a P001 reply is then also
                            // reported through Failure with its operator message. M00E and M011
                            // end the wait with nothing parsed, which leads to the generic failure
                            // text.
                            if (idMessage == "P101" || idMessage == "P102" || idMessage == "P001" || idMessage == "M00E" || idMessage == "M011")
                            {
                                waitResponse = false;
                            }
                        }

                        Thread.Sleep(100);
                    }

                    result.Success = (idMessage == "P101" || idMessage == "P102");
                }

                if (!result.Success)
                {
                    if (!string.IsNullOrWhiteSpace(result.OperatorMessage))
                    {
                        _state.Failure(result.OperatorMessage);
                    }
                    else
                    {
                        _state.Failure("TPA não respondeu correctamente");
                    }
                }

            }
            finally
            {
                Disconnect();
            }
        }

        public override void ClosePeriod()
        {

            try
            {
                CloseOpenResponse result = new CloseOpenResponse
                {
                    Success = false
                };
                if (!GetStatus(true)) return;
             
                SendMsg("P042" + "101" + "001049782");

                if (IsConnected() && WaitACK())
                {
                    bool waitResponse = true;
                    int time = Environment.TickCount + 60000;
                    string idMessage = string.Empty;
                    while (waitResponse && IsConnected() && Environment.TickCount < time)
                    {
                        string response = ReadResponse(60000);
                        if (!string.IsNullOrEmpty(response))
                        {
                            time = Environment.TickCount + 60000;
                            idMessage = response.Substring(0, 4);
                            if (idMessage == "M004") //Print message
                            {
                                M004Response M004Response = ParseM004Response(response);
                                result.CloseReceipt= M004Response.PrinterText;                               
                            }
                            else if (idMessage == "M001")
                            {
                                ParseM001Response(response); 
                            }                                                    
                            else if (idMessage == "P142" || idMessage == "P042")
                            {
                                // The summary and contract blocks are read only from a P142 with
                                // result 000. A P042 reply yields just its code and operator
                                // message.
                                result = ParsePeriodResponse(response, string.Empty);
                                _state.Success(result.OperatorMessage);
                            }

                            if (idMessage == "P142" || idMessage == "P042" || idMessage == "M00E" || idMessage == "M011")
                                waitResponse = false;
                        }
                        Thread.Sleep(100);
                    }

                    // Any P142 counts as closed, whatever its result code. P042, M00E, M011, a
                    // dropped link or 60 s of silence lead to Failure, using the operator message
                    // when one was parsed.
                    result.Success = (idMessage == "P142");
                }

                if (!result.Success)
                {
                    if (!string.IsNullOrWhiteSpace(result.OperatorMessage))
                    {
                        _state.Failure(result.OperatorMessage);
                    }
                    else
                    {
                        _state.Failure("TPA não respondeu correctamente");
                    }
                }
            }
            finally
            {
                Disconnect();
            }

        }

        public override void MaintenanceMode()
        {

            try
            {
                bool success = false;
                if (!GetStatus(true)) return;

                SendMsg("M00502");
                string result = string.Empty;
                if (IsConnected() && WaitACK())
                {
                    _state.Processing("MENU MANUTENÇÃO");
                    // Works like the supervisor menu but with option 02. It waits in 10 s steps
                    // with a 1 s pause after each until a non-empty reply arrives or the link
                    // drops, and that reply, whatever its id, is reported as Success.
                    do
                    {
                        result = WaitResponse("M005", 10000);
                        Thread.Sleep(1000);
                    } while (result == string.Empty && IsConnected());

                    success = result != string.Empty;
                }
                else
                {
                    success = false;
                }

                if (success)
                {
                    _state.Success(result);
                }
                else
                {
                    _state.Failure("TPA não respondeu correctamente");
                }
            }
            finally
            {
                Disconnect();
            }
        }

        #endregion
    }
}
