using Newtonsoft.Json;
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone
{
    public class TPAVerifoneP400 : TPAVerifone
    {
        /// <summary>
        /// _state must be set here because every handler below reports through it.
        /// </summary>
        public TPAVerifoneP400(TPARequestBaseCOM request, ITPAState state) : base(request, TPAModelEnum.VERIFONE_P400)
        {
            _state = state;
            _printMode = 1;
        }
        protected override PeriodResponse ParsePeriodResponse(string rawMessage)
        {
            // The character at index 2 is skipped between response code and command, so a frame
            // beginning with 00, any one character, then GS05 gives response 00 and command GS05.
            string response = rawMessage.Substring(0, 2);
            string command = rawMessage.Substring(3, 4);
            // Success starts false, so an unknown command or any other response code returns only
            // the code and command, with no other fields set.
            PeriodResponse resp = new()
            {
                ResponseCode = response,
                CommandCode = command,
                Success = false
            };
            if (command == "GS05")
            {
                // Both 00 and 90 are accepted as success. The offsets below assume the full
                // fixed-length layout, so a shorter message makes Substring throw
                // ArgumentOutOfRangeException.
                if (response == "00" || response == "90")
                {
                    resp.Success = true;
                    resp.TransactionDate = rawMessage.Substring(7, 8);
                    resp.PosIdentification = rawMessage.Substring(15, 8);
                    resp.PeriodNumber = rawMessage.Substring(23, 3);
                    resp.TransactionNumber = rawMessage.Substring(26, 3);
                    resp.MessageNumber = rawMessage.Substring(29, 3);
                    resp.EstatePeriod = rawMessage.Substring(32, 1);
                    resp.NewSoftware = rawMessage.Substring(33, 1);
                    resp.TransactionTime = rawMessage.Substring(34, 6);
                    resp.MessageCode = rawMessage.Substring(40, 4);
                    resp.MerchantAccount = rawMessage.Substring(44, 15);
                    resp.TotalMerchAmountSignal = rawMessage.Substring(59, 1);
                    resp.TotalMerchAmount = rawMessage.Substring(60, 10);
                    resp.LorderioResponseCode = rawMessage.Substring(70, 3);
                    resp.ReceiptDataSize = rawMessage.Substring(73, 2);
                    // The length is two hex digits giving the Base64 text length in characters:
                    // "1A" becomes 26, so characters 75–100 are read. The decoded text has each LF
                    // turned into CRLF.
                    int receiptSize = Convert.ToInt32(resp.ReceiptDataSize, 16);
                    resp.ReceiptData = rawMessage.Substring(75, receiptSize);
                    resp.ReceiptData = Encoding.UTF8.GetString(Convert.FromBase64String(resp.ReceiptData)).Replace("\n", "\r\n");
                }
            }
            else if (command == "GS04")
            {
                if (response == "00" || response == "90")
                {
                    resp.Success = true;
                    // GS04 uses a shorter layout with no date, time or amount: identification,
                    // estate period, then period and transaction numbers, with the receipt length
                    // at 22 and the receipt from 24.
                    resp.PosIdentification = rawMessage.Substring(7, 8);
                    resp.EstatePeriod = rawMessage.Substring(15, 1);
                    resp.PeriodNumber = rawMessage.Substring(16, 3);
                    resp.TransactionNumber = rawMessage.Substring(19, 3);
                    resp.ReceiptDataSize = rawMessage.Substring(22, 2);
                    int receiptSize = Convert.ToInt32(resp.ReceiptDataSize, 16);
                    resp.ReceiptData = rawMessage.Substring(24, receiptSize);
                    resp.ReceiptData = Encoding.UTF8.GetString(Convert.FromBase64String(resp.ReceiptData)).Replace("\n", "\r\n");
                }
            }
            return resp;
        }
        protected override void ValidatePeriodResponse(PeriodResponse periodResponse)
        {
            // Only a GS05 result can succeed here; any other command, including a successful GS04,
            // falls to the failure branch with its response code.
            CloseOpenResponse response = new CloseOpenResponse();
            response.Success = false;
            if (periodResponse.CommandCode == "GS05")
            {
                response.CloseReceipt = periodResponse.ReceiptData;
                response.Success = periodResponse.Success;
            }

            // On success the decoded receipt becomes the merchant receipt and the transaction
            // number becomes the state's content.
            if (response.Success)
            {
                //Pedido de impressão de recibo
                _state.SetMerchantReceipt(response.CloseReceipt)
                    .SetContent(periodResponse.TransactionNumber)
                    .Success(response.OperatorMessage);
            }
            else
            {
                // The failure text carries the raw two-character response code, e.g. "ERRO - 05".
                _state.Failure("ERRO - " + periodResponse.ResponseCode);
            }
        }
        /// <summary>
        /// Uses its own offsets with no separator: error condition 0–1, owner 2–3, code 4–5. A
        /// message starting "00GS03" gives owner GS and code 03; a message under six characters
        /// throws.
        /// </summary>
        private SupervisorResponse ParseSupervisorResponse(string rawMessage)
        {
            return new SupervisorResponse()
            {
                ErrorCondition = rawMessage.Substring(0, 2),
                CommandOwner = rawMessage.Substring(2, 2),
                CommandCode = rawMessage.Substring(4, 2)
            };
        }
        protected override void ReadResponseMaintenanceMode()
        {
            // WaitACK runs only once IsConnected is true; if either fails, nothing is read and a
            // communication error is reported.
            if (IsConnected() && WaitACK())
            {
                // The overall window is 10 s (TickCount is in milliseconds) while each read may
                // take up to 5 s, so only a few reads fit inside it.
                int tickEnd = Environment.TickCount + 10000;
                string response = String.Empty;
                while (Environment.TickCount < tickEnd)
                {
                    response = ReadResponse(5000);
                    if (!String.IsNullOrEmpty(response))
                    {
                        SupervisorResponse supervisorResponse = ParseSupervisorResponse(response);
                        // A message whose owner is not GS ends the wait as success and hands the
                        // raw text to the state. A GS message with code 02 ends it as failure. Any
                        // other GS message is ignored and the loop keeps reading.
                        if (supervisorResponse.CommandOwner != "GS")
                        {
                            _state.Success(response);
                            return;
                        }
                        else if (supervisorResponse.CommandCode == "02")
                        {
                            _state.Failure(response);
                            return;
                        }
                    }
                }
                // On timeout the last response, which may be empty, is still reported as success.
                _state.Success(response);
                return;
            }
            _state.Failure("ERRO DE COMUNICAÇÃO");
        }
        protected override void ReadResponseOpenPeriod(PeriodResponse response)
        {
            CloseOpenResponse res = new CloseOpenResponse();
            res.Success = false;
            // Only GS04 counts here; the whole CloseOpenResponse, with OpenReceipt set, is
            // serialised to JSON as the state's content.
            if (response.CommandCode == "GS04")
            {
                res.OpenReceipt = response.ReceiptData;
                res.Success = response.Success;
            }
            if (res.Success)
            {
                _state.SetContent(JsonConvert.SerializeObject(res))
                    .Success("SUCESSO");
            }
            else
            {
                _state.Failure("ERRO - " + response.ResponseCode);
            }
        }
        protected override PaymentResponse ParsePaymentResponse(string rawMessage)
        {
            PaymentResponse resp = new();
            string response = rawMessage.Substring(0, 2);
            string command = rawMessage.Substring(3, 4);
            resp.ResponseCode = response;
            resp.CommandCode = command;
            resp.Success = false;
            // The GS06 payment layout has fixed fields up to index 150, followed by two
            // variable-length receipts, each prefixed by a two-hex-digit length.
            if (command == "GS06")
            {
                if (response == "00" || response == "90")
                {
                    resp.Success = true;
                    resp.SequenceNumber = rawMessage.Substring(7, 10);
                    resp.TransactionDate = rawMessage.Substring(17, 8);
                    resp.PosIdentification = rawMessage.Substring(25, 8);
                    resp.PeriodNumber = rawMessage.Substring(33, 3);
                    resp.TransactionNumber = rawMessage.Substring(36, 3);
                    resp.MessageNumber = rawMessage.Substring(39, 3);
                    resp.MaskedPAN = rawMessage.Substring(42, 20);
                    resp.TransactionTime = rawMessage.Substring(62, 6);
                    resp.Amount = rawMessage.Substring(68, 8);
                    resp.MesssageCode = rawMessage.Substring(76, 4);
                    resp.AuthResponseCode = rawMessage.Substring(80, 2);
                    resp.LorderioResponseCode = rawMessage.Substring(82, 3);
                    resp.SANAuth = rawMessage.Substring(85, 20);
                    resp.PrivateLabelCode = rawMessage.Substring(105, 3);
                    resp.EntryMode = rawMessage.Substring(108, 1);
                    resp.ReceiptFormat = rawMessage.Substring(109, 1);
                    resp.TextMerchant = rawMessage.Substring(110, 40);
                    resp.ReceiptSizeMerchant = rawMessage.Substring(150, 2);
                    // The customer block begins right after the merchant data. With merchant
                    // length "10" (16), the merchant text is 152–167, the customer length is read
                    // at 168–169 and the customer text starts at 170.
                    int receiptSize = Convert.ToInt32(resp.ReceiptSizeMerchant, 16);
                    resp.ReceiptDataMerchant = rawMessage.Substring(152, receiptSize);
                    resp.ReceiptSizeCustomer = rawMessage.Substring(152 + receiptSize, 2);
                    int receiptSizeCustomer = Convert.ToInt32(resp.ReceiptSizeCustomer, 16);
                    resp.ReceiptDataCustomer = rawMessage.Substring(152 + receiptSize + 2, receiptSizeCustomer);
                    // Both receipts are decoded from Base64 to UTF-8 only after all slicing,
                    // because the offsets count Base64 characters. Unlike the period receipts,
                    // their line endings are left as sent.
                    byte[] data = Convert.FromBase64String(resp.ReceiptDataMerchant);
                    resp.ReceiptDataMerchant = Encoding.UTF8.GetString(data);
                    data = Convert.FromBase64String(resp.ReceiptDataCustomer);
                    resp.ReceiptDataCustomer = Encoding.UTF8.GetString(data);
                }
                // For code 75 the error text sits at 44 after a two-hex-digit length at 42, and
                // DataSizeError is overwritten with that text while Success stays false.
                if (response == "75")
                {
                    resp.DataSizeError = rawMessage.Substring(42, 2);
                    int errorSize = Convert.ToInt32(resp.DataSizeError, 16);
                    resp.DataSizeError = rawMessage.Substring(44, errorSize);
                }
            }
            return resp;
        }
        protected override string ReadResponse(int READ_TIMEOUT)
        {
            // The deadline is computed once, so READ_TIMEOUT bounds the whole wait rather than
            // each ReadBuffer call.
            int tickEnd = Environment.TickCount + READ_TIMEOUT;
            bool stop = false;
            bool isMsgDone = false;
            string msg = string.Empty;

            try
            {
                while (!stop && Environment.TickCount < tickEnd)
                {
                    ReadBuffer();

                    if (_bufferRead.Any())
                    {
                        // The whole of _bufferRead is decoded as ASCII on each pass and searched
                        // again. A frame is taken only once both DLE STX and DLE ETX are present.
                        string str = Encoding.ASCII.GetString(_bufferRead.ToArray());
                        string DLE_STX = "\u0010\u0002";
                        string DLE_ETX = "\u0010\u0003";
                        bool hasSTX = str.Contains(DLE_STX);
                        isMsgDone = str.Contains(DLE_ETX);
                        if (hasSTX && isMsgDone)
                        {
                            msg = ExtractText(str, DLE_STX, DLE_ETX);
                            stop = true;
                        }
                    }
                }

                // Only a non-blank frame is acknowledged; on timeout nothing is written and an
                // empty string is returned.
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    // Sends one ASCII ACK character (0x06) back to the terminal before the frame
                    // is parsed.
                    _serialPort.Write('\u0006'.ToString());
                    _logger.Information("<<RCVD<< " + msg);

                    BasicResponse basicResponse = ParseBasicResponse(msg.ToString());
                    // GS33 frames are status updates: their text goes to _state.Processing, and
                    // the raw frame is still returned to the caller.
                    if (basicResponse.CommandCode == "GS33")
                    {
                        string tpaStatus = ParsePOSStatusResponse(msg.ToString());
                        if (!string.IsNullOrWhiteSpace(tpaStatus))
                        {
                            _state.Processing(tpaStatus);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or writing is logged and reported as a Processing
                // message rather than a failure, and whatever msg held is returned.
                _logger.Information("COMM ERROR: " + ex.Message);
                _state.Processing("COMM ERROR: " + ex.Message);
            }
            return msg.ToString();
        }
        private string ExtractText(string str, string Delim1, string Delim2)
        {
            int start = str.IndexOf(Delim1, StringComparison.Ordinal);
            if (start >= 0)
            {
                int end = str.IndexOf(Delim2, start + Delim1.Length, StringComparison.Ordinal);
                if (end >= 0)
                {
                    return str.Substring(start + Delim1.Length, end - start - Delim1.Length);
                }
            }
            return string.Empty;
        }
        private string ParsePOSStatusResponse(string rawMessage)
        {
            // The status is the two characters at 8–9, so "20" gives "INTRODUÇÃO DE PIN". Codes
            // not listed give "UNKNOWN STATUS", and a non-GS33 message gives an empty string,
            // which ReadResponse skips.
            if (rawMessage.Substring(3, 4) == "GS33")
            {
                string status = rawMessage.Substring(8, 2);
                switch (status)
                {
                    case "01":
                        return "CARTÃO LIDO";
                    case "02":
                        return "RETIRE CARTÃO";
                    case "03":
                        return "CARTÃO REMOVIDO";
                    case "04":
                        return "TROQUE CARTÃO";
                    case "05":
                        return "TROCA DE INTERFACE DE CARTÃO";
                    case "06":
                        return "VOLTE A APRESENTAR DISPOSITIVO";
                    case "07":
                        return "QRCODE MBWAY LIDO";
                    case "10":
                        return "SELEÇÃO DE APLICAÇÃO EMV";
                    case "11":
                        return "CONFIRMAÇÃO DE MONTANTE";
                    case "12":
                        return "SELEÇÃO CONVERSÃO MOEDA";
                    case "13":
                        return "CONFIRMAÇÃO CONVERSÃO MOEDA";
                    case "20":
                        return "INTRODUÇÃO DE PIN";
                    case "21":
                        return "PIN INCORRECTO";
                    case "22":
                        return "ÚLTIMA TENTATIVA DE PIN";
                    case "23":
                        return "TENTATIVAS DE PIN ATINGIDAS";
                    case "24":
                        return "PIN OK";
                    case "25":
                        return "PIN INTRODUZIDO";
                    case "30":
                        return "INICIAR COMUNICAÇÕES";
                    case "31":
                        return "EM COMUNICAÇÃO";
                    case "32":
                        return "ERRO DE COMUNICAÇÃO";
                    case "40":
                        return "A PROCESSAR TRANSAÇÃO";
                    case "41":
                        return "TRANSAÇÃO CANCELADA";
                    case "42":
                        return "TRANSAÇÃO RECUSADA";
                    case "43":
                        return "TRANSAÇÃO APROVADA";
                    case "50":
                        return "GERAR RECIBO PARA IMPRESSÃO";
                    case "51":
                        return "VERIFIQUE ASSINATURA";
                    default:
                        return "UNKNOWN STATUS";
                }
            }
            return string.Empty;

        }
        protected override RefundResponse ParseRefundResponse(string rawMessage)
        {
            RefundResponse resp = new();
            string response = rawMessage.Substring(0, 2);
            string command = rawMessage.Substring(3, 4);
            resp.ResponseCode = response;
            resp.CommandCode = command;
            resp.Success = false;
            // The GS07 refund layout differs from GS06: the masked PAN at 31 comes before date and
            // time, and the merchant receipt length sits at 74 with its data from 76.
            if (command == "GS07")
            {
                if (response == "00" || response == "90")
                {
                    resp.Success = true;
                    resp.SequenceNumber = rawMessage.Substring(7, 10);
                    resp.PosIdentification = rawMessage.Substring(17, 8);
                    resp.PeriodNumber = rawMessage.Substring(25, 3);
                    resp.TransactionNumber = rawMessage.Substring(28, 3);
                    resp.MaskedPAN = rawMessage.Substring(31, 20);
                    resp.TransactionDate = rawMessage.Substring(51, 8);
                    resp.TransactionTime = rawMessage.Substring(59, 6);
                    resp.Amount = rawMessage.Substring(65, 8);
                    resp.EntryMode = rawMessage.Substring(73, 1);
                    resp.ReceiptSizeMerchant = rawMessage.Substring(74, 2);
                    int receiptSize = Convert.ToInt32(resp.ReceiptSizeMerchant, 16);
                    resp.ReceiptDataMerchant = rawMessage.Substring(76, receiptSize);
                    resp.ReceiptSizeCustomer = rawMessage.Substring(76 + receiptSize, 2);
                    int receiptSizeCustomer = Convert.ToInt32(resp.ReceiptSizeCustomer, 16);
                    resp.ReceiptDataCustomer = rawMessage.Substring(76 + receiptSize + 2, receiptSizeCustomer);
                    byte[] data = Convert.FromBase64String(resp.ReceiptDataMerchant);
                    resp.ReceiptDataMerchant = Encoding.UTF8.GetString(data);
                    data = Convert.FromBase64String(resp.ReceiptDataCustomer);
                    resp.ReceiptDataCustomer = Encoding.UTF8.GetString(data);
                }
                // For code 75 the error text is read from 19 after a two-hex-digit length at 17.
                if (response == "75")
                {
                    resp.DataSizeError = rawMessage.Substring(17, 2);
                    int errorSize = Convert.ToInt32(resp.DataSizeError, 16);
                    resp.DataSizeError = rawMessage.Substring(19, errorSize);
                }
            }
            return resp;
        }
        protected override void ReadResponseRefund(RefundResponse response)
        {
            // Only 00 counts as success here, so a 90 response that ParseRefundResponse marked
            // successful still takes the failure branch.
            if (response.CommandCode == "GS07" && response.ResponseCode == "00")
            {
                _state.SetCustomerReceipt(response.ReceiptDataCustomer)
                    .SetMerchantReceipt(response.ReceiptDataMerchant)
                    .Success("SUCESSO");
            }
            else
            {
                // The failure text joins GetPurchaseError's text for the code with the code itself
                // in brackets.
                _state.Failure(GetPurchaseError(response.ResponseCode) + " (" + response.ResponseCode + ")");
            }
        }
        protected override void ReadResponseSupervisorMode()
        {
            // Success("SUPERVISOR") is reported before any reading, and later calls follow it. If
            // the 10 s window passes with no matching message, nothing further is reported.
            _state.Success("SUPERVISOR");
            int tickEnd = Environment.TickCount + 10000;
            while (Environment.TickCount < tickEnd)
            {
                string response = ReadResponse(5000);
                if (!String.IsNullOrEmpty(response))
                {
                    SupervisorResponse supervisorResponse = ParseSupervisorResponse(response);
                    // A non-GS message is stored as the customer receipt with "IMPRIMIR". A GS
                    // message with code 03 is reported as success. Any other message keeps the
                    // loop going.
                    if (supervisorResponse.CommandOwner != "GS")
                    {
                        _state.SetCustomerReceipt(response).Success("IMPRIMIR");
                        return;
                    }
                    else if (supervisorResponse.CommandOwner == "GS" &&
                        supervisorResponse.CommandCode == "03")
                    {
                        _state.Success(response);
                        return;
                    }
                }

            }
        }
        protected override bool ReadIdleResponse(BasicResponse response)
        {
            // A null response is not idle; otherwise only response code 00 counts as idle.
            return response != null && response.ResponseCode == "00";
        }
    }
}
