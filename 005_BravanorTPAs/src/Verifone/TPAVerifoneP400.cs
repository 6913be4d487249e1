/*
 * Talks to a card payment terminal over a serial port with framed text messages and turns its
 * replies into results on the shared ITPAState. ReadResponse gathers bytes until it holds a DLE
 * STX … DLE ETX frame, acknowledges it, and passes live status messages to the state as progress
 * text. The Parse* methods cut fixed-width fields out of the frame body by character offset and
 * decode the Base64 receipts. The ReadResponse*, Validate* and ReadIdleResponse overrides of
 * TPAVerifone then report success or failure, with receipts or content, through that same state
 * object.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

public class TPAVerifoneP400 : TPAVerifone
{
    /// <summary>
    /// Keeps the state object that every reporting method below writes its success, failure,
    /// receipts and progress to.
    /// </summary>
    public TPAVerifoneP400(TPARequestBaseCOM request, ITPAState state) : base(request, TPAModelEnum.VERIFONE_P400)
    {
        _state = state;
        _printMode = 1;
    }

    /// <summary>
    /// Reply bodies share one header: a two-character response code at 0, one skipped character at
    /// 2, and a four-character command code at 3–6. A body shorter than seven characters throws
    /// ArgumentOutOfRangeException before anything is filled in.
    /// </summary>
    protected override PeriodResponse ParsePeriodResponse(string rawMessage)
    {
        var responseCode = rawMessage.Substring(0, 2);
        var commandCode = rawMessage.Substring(3, 4);

        var response = new PeriodResponse
        {
            ResponseCode = responseCode,
            CommandCode = commandCode,
            Success = false
        };

        // Both "00" and "90" count as success. Any other code, or a command other than GS05 or
        // GS04, returns only the two codes with Success false.
        if (commandCode == "GS05")
        {
            if (responseCode == "00" || responseCode == "90")
            {
                response.Success = true;

                response.TransactionDate = rawMessage.Substring(7, 8);
                response.PosIdentification = rawMessage.Substring(15, 8);
                response.PeriodNumber = rawMessage.Substring(23, 3);
                response.TransactionNumber = rawMessage.Substring(26, 3);
                response.MessageNumber = rawMessage.Substring(29, 3);
                response.EstatePeriod = rawMessage.Substring(32, 1);
                response.NewSoftware = rawMessage.Substring(33, 1);
                response.TransactionTime = rawMessage.Substring(34, 6);
                response.MessageCode = rawMessage.Substring(40, 4);

                response.MerchantAccount = rawMessage.Substring(44, 15);
                response.TotalMerchAmountSignal = rawMessage.Substring(59, 1);
                response.TotalMerchAmount = rawMessage.Substring(60, 10);
                response.LorderioResponseCode = rawMessage.Substring(70, 3);

                // The length field is two hex digits giving a count of Base64 characters, so a
                // field of "1F" reads 31 characters starting at offset 75.
                response.ReceiptDataSize = rawMessage.Substring(73, 2);
                var receiptSize = Convert.ToInt32(response.ReceiptDataSize, 16);
                response.ReceiptData = rawMessage.Substring(75, receiptSize);
                // The receipt is Base64 of UTF-8 text; invalid Base64 throws FormatException. Bare
                // LF line ends become CRLF here, which the payment and refund parsers do not do.
                response.ReceiptData = System.Text.Encoding.UTF8
                    .GetString(Convert.FromBase64String(response.ReceiptData)).Replace("\n", "\r\n");
            }
        }

        // The GS04 layout is shorter than the GS05 one: it has no date, time or merchant totals,
        // so its receipt length sits at offset 22.
        if (commandCode == "GS04")
        {
            if (responseCode == "00" || responseCode == "90")
            {
                response.Success = true;

                response.PosIdentification = rawMessage.Substring(7, 8);
                response.EstatePeriod = rawMessage.Substring(15, 1);
                response.PeriodNumber = rawMessage.Substring(16, 3);
                response.TransactionNumber = rawMessage.Substring(19, 3);

                response.ReceiptDataSize = rawMessage.Substring(22, 2);
                var receiptSize = Convert.ToInt32(response.ReceiptDataSize, 16);
                response.ReceiptData = rawMessage.Substring(24, receiptSize);
                response.ReceiptData = System.Text.Encoding.UTF8
                    .GetString(Convert.FromBase64String(response.ReceiptData)).Replace("\n", "\r\n");
            }
        }

        return response;
    }

    /// <summary>
    /// Only a successful GS05 reply leads to success. Its decoded receipt is stored as the merchant
    /// receipt and its transaction number as content. A GS04 reply, or any unsuccessful one, is
    /// reported as "ERRO - " plus the response code.
    /// </summary>
    protected override void ValidatePeriodResponse(PeriodResponse periodResponse)
    {
        var closeResponse = new CloseOpenResponse();
        closeResponse.Success = false;

        if (periodResponse.CommandCode == "GS05")
        {
            closeResponse.CloseReceipt = periodResponse.ReceiptData;
            closeResponse.Success = periodResponse.Success;
        }

        if (closeResponse.Success)
        {
            _state
                .SetMerchantReceipt(closeResponse.CloseReceipt)
                .SetContent(periodResponse.TransactionNumber)
                .Success(closeResponse.OperatorMessage);
        }
        else
            _state.Failure("ERRO - " + periodResponse.ResponseCode);
    }

    /// <summary>
    /// Supervisor messages use a different header from the parse methods above: two characters each
    /// for the error condition, the command owner and the command code at offsets 0, 2 and 4. A
    /// message under six characters throws.
    /// </summary>
    private SupervisorResponse ParseSupervisorResponse(string rawMessage)
    {
        return new SupervisorResponse
        {
            ErrorCondition = rawMessage.Substring(0, 2),
            CommandOwner = rawMessage.Substring(2, 2),
            CommandCode = rawMessage.Substring(4, 2)
        };
    }

    /// <summary>
    /// Runs only after the port is connected and WaitACK succeeds. Otherwise it reports a
    /// communication error without reading anything.
    /// </summary>
    protected override void ReadResponseMaintenanceMode()
    {
        if (IsConnected() && WaitACK())
        {
            // The loop lasts about 10 seconds in all, and each ReadResponse call may block for up
            // to 5 seconds of that.
            var timeout = Environment.TickCount + 10000;

            var lastResponse = string.Empty;

            while (Environment.TickCount < timeout)
            {
                lastResponse = ReadResponse(5000);

                if (!string.IsNullOrEmpty(lastResponse))
                {
                    var response = ParseSupervisorResponse(lastResponse);

                    // A message whose owner is not "GS" ends the wait as a success, with the raw
                    // frame as its text.
                    if (response.CommandOwner != "GS")
                    {
                        _state.Success(lastResponse);
                        return;
                    }

                    // A "GS" message with command code "02" ends the wait as a failure.
                    if (response.CommandCode == "02")
                    {
                        _state.Failure(lastResponse);
                        return;
                    }
                }
            }

            // When time runs out, the result is still success. Its text is whatever the last read
            // returned, and that is empty if the final read got nothing, even after earlier
            // frames.
            _state.Success(lastResponse);
        }
        else
        {
            _state.Failure("ERRO DE COMUNICAÇÃO");
        }
    }

    /// <summary>
    /// Only a successful GS04 reply yields success. The whole CloseOpenResponse, with its
    /// OpenReceipt filled, is sent as JSON content.
    /// </summary>
    protected override void ReadResponseOpenPeriod(PeriodResponse response)
    {
        var closeResponse = new CloseOpenResponse();
        closeResponse.Success = false;

        if (response.CommandCode == "GS04")
        {
            closeResponse.OpenReceipt = response.ReceiptData;
            closeResponse.Success = response.Success;
        }

        if (closeResponse.Success)
        {
            _state
                .SetContent(JsonConvert.SerializeObject(closeResponse))
                .Success("SUCESSO");
        }
        else
            _state.Failure("ERRO - " + response.ResponseCode);
    }

    /// <summary>
    /// Uses the same header layout as ParsePeriodResponse but takes only command GS06. On "00" or
    /// "90" it reads fixed fields from offset 7 up to the merchant text ending at 149, then two
    /// receipts, each with its own length.
    /// </summary>
    protected override PaymentResponse ParsePaymentResponse(string rawMessage)
    {
        var response = new PaymentResponse();

        var responseCode = rawMessage.Substring(0, 2);
        var commandCode = rawMessage.Substring(3, 4);

        response.ResponseCode = responseCode;
        response.CommandCode = commandCode;
        response.Success = false;

        if (commandCode == "GS06")
        {
            if (responseCode == "00" || responseCode == "90")
            {
                response.Success = true;
                response.SequenceNumber = rawMessage.Substring(7, 10);
                response.TransactionDate = rawMessage.Substring(17, 8);
                response.PosIdentification = rawMessage.Substring(25, 8);
                response.PeriodNumber = rawMessage.Substring(33, 3);
                response.TransactionNumber = rawMessage.Substring(36, 3);
                response.MessageNumber = rawMessage.Substring(39, 3);
                response.MaskedPAN = rawMessage.Substring(42, 20);
                response.TransactionTime = rawMessage.Substring(62, 6);
                response.Amount = rawMessage.Substring(68, 8);
                response.MesssageCode = rawMessage.Substring(76, 4);
                response.AuthResponseCode = rawMessage.Substring(80, 2);
                response.LorderioResponseCode = rawMessage.Substring(82, 3);
                response.SANAuth = rawMessage.Substring(85, 20);
                response.PrivateLabelCode = rawMessage.Substring(105, 3);
                response.EntryMode = rawMessage.Substring(108, 1);
                response.ReceiptFormat = rawMessage.Substring(109, 1);
                response.TextMerchant = rawMessage.Substring(110, 40);

                // The customer receipt's offsets depend on the merchant length. With a merchant
                // length of "40" (64), its length field is at 216–217 and its data starts at 218.
                response.ReceiptSizeMerchant = rawMessage.Substring(150, 2);
                var receiptSizeMerchant = Convert.ToInt32(response.ReceiptSizeMerchant, 16);
                response.ReceiptDataMerchant = rawMessage.Substring(152, receiptSizeMerchant);

                response.ReceiptSizeCustomer = rawMessage.Substring(152 + receiptSizeMerchant, 2);
                var receiptSizeCustomer = Convert.ToInt32(response.ReceiptSizeCustomer, 16);
                response.ReceiptDataCustomer = rawMessage.Substring(152 + receiptSizeMerchant + 2, receiptSizeCustomer);

                // Both receipts are Base64-decoded as UTF-8 only after both have been cut out,
                // because the offsets count encoded characters.
                var bytes = Convert.FromBase64String(response.ReceiptDataMerchant);
                response.ReceiptDataMerchant = System.Text.Encoding.UTF8.GetString(bytes);

                bytes = Convert.FromBase64String(response.ReceiptDataCustomer);
                response.ReceiptDataCustomer = System.Text.Encoding.UTF8.GetString(bytes);
            }

            //75 - ERRO NO PARSING DOS DADOS
            if (responseCode == "75")
            {
                // On code "75" a two-hex-digit length at offset 42 gives the size of the error
                // text that follows at 44. DataSizeError first holds that length and is then
                // overwritten with the text.
                response.DataSizeError = rawMessage.Substring(42, 2);
                var dataSizeError = Convert.ToInt32(response.DataSizeError, 16);
                response.DataSizeError = rawMessage.Substring(44, dataSizeError);
            }
        }

        return response;
    }

    /// <summary>
    /// Adds each batch from ReadBuffer to strData as ASCII until it holds both the DLE STX start
    /// and DLE ETX end markers, or READ_TIMEOUT milliseconds pass. It returns the text between
    /// them, or an empty string on timeout or error.
    /// </summary>
    protected override string ReadResponse(int READ_TIMEOUT)
    {
        var timeout = Environment.TickCount + READ_TIMEOUT;

        var messageEndReceived = false;
        var hasEndSecond = false;

        var response = string.Empty;
        var strData = string.Empty;

        try
        {
            while (!messageEndReceived && Environment.TickCount < timeout)
            {
                ReadBuffer();
                if (_bufferRead.Any())
                {
                    // Frames can arrive over several reads, so the markers are searched in the
                    // whole accumulated text rather than only in the latest batch.
                    strData += System.Text.Encoding.ASCII.GetString(_bufferRead.ToArray());

                    var strStart = $"{'\u0010'}{'\u0002'}";
                    var strEnd = $"{'\u0010'}{'\u0003'}";

                    var foundStart = strData.Contains(strStart);
                    hasEndSecond = strData.Contains(strEnd);

                    // ExtractText runs only once both markers are present. It returns empty if the
                    // end marker appears only before the start marker, which still ends the loop.
                    if (foundStart && hasEndSecond)
                    {
                        response = ExtractText(strData, strStart, strEnd);

                        messageEndReceived = true;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(response))
            {
                // Only a non-blank frame is acknowledged with a single ACK character.
                _serialPort.Write('\u0006'.ToString());
                _logger.Information("<<RCVD<< " + response);

                // A frame with "GS33" at offset 3 is a status message, and its text goes to the
                // state as progress. The frame is still returned, so callers see it too.
                if (response.IndexOf("GS33", StringComparison.Ordinal) == 3)
                {
                    var strMessage = ParsePOSStatusResponse(response);
                    if (!string.IsNullOrWhiteSpace(strMessage))
                        _state.Processing(strMessage);
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from reading, writing or logging are reported as progress, not as
            // failure. The method then returns whatever frame text it had extracted.
            _logger.Information("COMM ERROR: " + ex.Message);
            _state.Processing("COMM ERROR: " + ex.Message);
        }

        return response.ToString();
    }

    /// <summary>
    /// Returns the text after the first Delim1 and before the first Delim2 that follows it. For "x"
    /// DLE STX "AB" DLE ETX DLE ETX the result is "AB"; with either marker missing it is empty.
    /// </summary>
    private string ExtractText(string str, string Delim1, string Delim2)
    {
        var iPos1 = str.IndexOf(Delim1, StringComparison.Ordinal);

        if (iPos1 >= 0)
        {
            var iPos2 = str.IndexOf(Delim2, iPos1 + Delim1.Length, StringComparison.Ordinal);
            if (iPos2 >= 0)
            {
                return str.Substring(iPos1 + Delim1.Length, iPos2 - iPos1 - Delim1.Length);
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// The two-character status code is read at offset 8, one character after the command code.
    /// Unlisted codes give "UNKNOWN STATUS", and a non-GS33 message gives an empty string, which
    /// ReadResponse does not forward.
    /// </summary>
    private string ParsePOSStatusResponse(string rawMessage)
    {
        var messageType = rawMessage.Substring(3, 4);

        if (messageType == "GS33")
        {
            var messageCode = rawMessage.Substring(8, 2);

            switch (messageCode)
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

    /// <summary>
    /// Same approach as ParsePaymentResponse for command GS07, with a shorter fixed part. The
    /// merchant receipt length is at offset 74, so every later offset shifts left.
    /// </summary>
    protected override RefundResponse ParseRefundResponse(string rawMessage)
    {
        var response = new RefundResponse();

        var responseCode = rawMessage.Substring(0, 2);

        var commandCode = rawMessage.Substring(3, 4);

        response.ResponseCode = responseCode;
        response.CommandCode = commandCode;
        response.Success = false;

        if (commandCode == "GS07")
        {
            if (responseCode == "00" || responseCode == "90")
            {
                response.Success = true;

                response.SequenceNumber = rawMessage.Substring(7, 10);

                response.PosIdentification = rawMessage.Substring(17, 8);
                response.PeriodNumber = rawMessage.Substring(25, 3);
                response.TransactionNumber = rawMessage.Substring(28, 3);

                response.MaskedPAN = rawMessage.Substring(31, 20);

                response.TransactionDate = rawMessage.Substring(51, 8);

                response.TransactionTime = rawMessage.Substring(59, 6);

                response.Amount = rawMessage.Substring(65, 8);

                response.EntryMode = rawMessage.Substring(73, 1);

                // Example: a merchant length of "20" (32) puts the data at 76–107, the customer
                // length at 108–109 and the customer data from 110.
                response.ReceiptSizeMerchant = rawMessage.Substring(74, 2);

                var receiptSizeMerchant = Convert.ToInt32(response.ReceiptSizeMerchant, 16);

                response.ReceiptDataMerchant = rawMessage.Substring(76, receiptSizeMerchant);

                response.ReceiptSizeCustomer = rawMessage.Substring(76 + receiptSizeMerchant, 2);

                var receiptSizeCustomer = Convert.ToInt32(response.ReceiptSizeCustomer, 16);

                response.ReceiptDataCustomer = rawMessage.Substring(76 + receiptSizeMerchant + 2, receiptSizeCustomer);

                var bytes = Convert.FromBase64String(response.ReceiptDataMerchant);
                response.ReceiptDataMerchant = System.Text.Encoding.UTF8.GetString(bytes);

                bytes = Convert.FromBase64String(response.ReceiptDataCustomer);
                response.ReceiptDataCustomer = System.Text.Encoding.UTF8.GetString(bytes);
            }

            //75 - ERRO NO PARSING DOS DADOS
            if (responseCode == "75")
            {
                // For code "75" the error length is at 17, straight after the sequence number, not
                // at 42 as in payment replies.
                response.DataSizeError = rawMessage.Substring(17, 2);
                var dataSizeError = Convert.ToInt32(response.DataSizeError, 16);
                response.DataSizeError = rawMessage.Substring(19, dataSizeError);
            }
        }

        return response;
    }

    /// <summary>
    /// Success needs command GS07 and response code "00" exactly. A "90" reply, though parsed with
    /// Success set, goes to the failure branch with GetPurchaseError's text and the code in
    /// brackets.
    /// </summary>
    protected override void ReadResponseRefund(RefundResponse response)
    {
        if (response.CommandCode == "GS07" && response.ResponseCode == "00")
        {
            _state
                .SetCustomerReceipt(response.ReceiptDataCustomer)
                .SetMerchantReceipt(response.ReceiptDataMerchant)
                .Success("SUCESSO");
        }
        else
            _state.Failure(GetPurchaseError(response.ResponseCode) + " (" + response.ResponseCode + ")");
    }

    /// <summary>
    /// Reports "SUPERVISOR" as success before reading. Then for about 10 seconds it waits for one
    /// more message that may override that result; if none arrives, the first success stands.
    /// </summary>
    protected override void ReadResponseSupervisorMode()
    {
        _state.Success("SUPERVISOR");

        var timeout = Environment.TickCount + 10000;
        while (Environment.TickCount < timeout)
        {
            var response = ReadResponse(5000);

            if (!string.IsNullOrEmpty(response))
            {
                var supervisorResponse = ParseSupervisorResponse(response);

                // A non-"GS" owner marks the raw frame as printable content: it is stored as the
                // customer receipt and reported with "IMPRIMIR".
                if (supervisorResponse.CommandOwner != "GS")
                {
                    _state.SetCustomerReceipt(response).Success("IMPRIMIR");
                    return;
                }

                // A "GS" message with command code "03" ends the wait with the raw frame as
                // success text. Other "GS" messages are ignored and the loop keeps reading.
                if (supervisorResponse.CommandOwner == "GS" && supervisorResponse.CommandCode == "03")
                {
                    _state.Success(response);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Only a non-null response with code "00" counts as idle; "90" and all other codes return
    /// false.
    /// </summary>
    protected override bool ReadIdleResponse(BasicResponse response)
    {
        return response != null && response.ResponseCode == "00";
    }
}
