/*
 * Drives an Ingenico payment terminal over a serial link by exchanging framed text messages whose
 * first four characters are a message code, and turns the replies into calls on the shared
 * ITPAState. Outgoing text is framed by FormatMsg and sent through SendMsg. Each operation then
 * waits for an ACK and polls ReadResponse in a loop, dispatching on the code: M001 updates the
 * displayed text, M004 delivers receipts, and codes specific to the operation end the loop. A
 * purchase needs GetStatus to pass first and hands the M025 it receives to Confirm, which replies,
 * waits for the final result and tries to reconnect on timeout or M011. Period opening and closing
 * replies are decoded by ParsePeriodResponse from fixed character offsets.
 */
using System.IO.Ports;
using System.Net.Sockets;
using Bravanor.TPAs.Model;
using static Bravanor.TPAs.ASCIIConstants;

namespace Bravanor.TPAs.Ingenico;

/// <summary>
/// Provide some pre-defined commands for the communication with the TPA
/// </summary>
static class IngenicoRequest
{
    /// <summary>
    /// Builds the purchase request with the print mode inserted as one digit and the amount
    /// appended as at least eight zero-padded digits, so 1234 cents becomes 00001234; amounts above
    /// 99999999 cents make the field longer than eight digits.
    /// </summary>
    public static string GetPurchaseCommand(int printMode, int cents)
    {
        string x = cents.ToString("D8");
        return $"P0510{printMode}1001049782{x}";
    }

    /// <summary>
    /// Builds the refund request with the amount as eight zero-padded digits followed directly by
    /// the reference, appended unchanged, so the reference length sets the message length.
    /// </summary>
    public static string GetRefundCommand(string reference, int cents)
    {
        string x = cents.ToString("D8");
        return $"P061001001029782{x}{reference}";
    }
}


/// <summary>
/// Result of a period open or close. ParsePeriodResponse fills the codes, operator message, period
/// and counter fields, the groups and the two totals, which are decimal strings in the current
/// culture; Success and CloseReceipt are set by the callers.
/// </summary>
public class CloseOpenResponse
{
    public bool Success { get; set; }

    // For M004
    public string CloseReceipt { get; set; }

    // For P102 & P142
    public List<Transaction> Transactions { get; set; }
    public List<Contract> Contracts { get; set; }
    public string NumPeriod { get; set; }
    public string IdTPA { get; set; }
    public string NumTrx { get; set; }
    public string NumMsg { get; set; }

    // For M001
    public string CommandCode { get; set; }
    public string ResponseCode { get; set; }
    public string OperatorMessage { get; set; }
    public string TotalCommission { get; set; }
    public string TotalAmount { get; set; }
}

/// <summary>
/// Outcome of Confirm. IsContactless is true only when the final code was P155, and the receipts
/// are set to empty on the recovery paths.
/// </summary>
public class ConfirmResponse
{
    public bool Success { get; set; }    
    public string MerchantReceipt { get; set; }
    public string CustomerReceipt { get; set; }
    public string OperatorMessage { get; set; }
    public bool IsContactless { get; set; }
}

/// <summary>
/// One contract group, either from a P142 reply, where the amounts are the raw digits with a sign
/// taken from a '-' character, or from a printed close report, where the printed values are
/// multiplied by 100.
/// </summary>
public class Contract
{
    public string Description { get; set; }
    public int TotalTransactions { get; set; }
    public decimal TotalAmount { get; set; }
    public decimal TotalComission { get; set; }
}

public class M001Response
{
    public string CommandCode { get; set; }
    public string ResponseCode { get; set; }
    public string DisplayText { get; set; }
}
public class M004Response
{
    public string CommandCode { get; set; }
    public string ReceiptType { get; set; }
    public string PrinterText { get; set; }
}
/// <summary>
/// Fields cut from fixed offsets by ParseM025Response; all of them stay null unless the message
/// starts with M025.
/// </summary>
public class M025Response
{
    public string CommandCode { get; set; }
    public string CommandVersion { get; set; }
    public string ControlNumber { get; set; }
    public string OriginalMessageCode { get; set; }
    public string PosIdentification { get; set; }
    public string AccountPeriodNumber { get; set; }
    public string TransactionSequenceNumber { get; set; }
    public string ReceiptFormat { get; set; }
    public string ResponseDateTime { get; set; }
    public string Amount { get; set; }
}

/// <summary>
/// Decoded M000 status reply; GetStatus treats the terminal as in service only when ResponseCode is
/// 000 and PosStatus is 2.
/// </summary>
public class StatusResponse
{
    public string CommandCode { get; set; }
    public string ResponseCode { get; set; }
    public string OperatorMessage { get; set; }
    public string ProfileDescription { get; set; }
    public string PosStatus { get; set; }
}

/// <summary>
/// One transaction group from a P142 reply; unlike Contract, its amount has no sign character and
/// is parsed from ten digits.
/// </summary>
public class Transaction
{
    public string Description { get; set; }
    public int TotalTransactions { get; set; }
    public decimal AmountTotal { get; set; }
}

/// <summary>
/// TPAIngenico
/// </summary>
public class TPAIngenico : BaseCOMTPA
{
    /// <summary>
    /// PrintMode defaults to 0 when the request leaves it null. It is sent as a digit in the status
    /// and purchase commands, and a value of 1 makes recovery wait for the M005 that follows a
    /// reprint.
    /// </summary>
    public TPAIngenico(TPARequestBaseCOM request, ITPAState state) : base(request, TPAModelEnum.INGENICO)
    {
        _state = state;
        _printMode = request.PrintMode ?? 0;
    }
    /// <summary>
    /// Answers the terminal's M025 and waits for the final result. The appended digit is 0 when
    /// success is true and 1 otherwise, so the Confirm(true, ...) call in Purchase sends M025000.
    /// </summary>
    private ConfirmResponse Confirm(bool success, bool forcePrintMerchantReceipt)
    {
        ConfirmResponse res = new ConfirmResponse();

        SendMsg("M02500" + Convert.ToInt32(success == false));

        if (IsConnected() && WaitACK())
        {
            bool waiting = true;
            // The 300000 ms window is pushed forward each time a message arrives, so only five
            // minutes without any message counts as a timeout.
            int timeout = Environment.TickCount + 300000;
            string code = string.Empty;
            string responseCode = string.Empty;

            while (waiting && Environment.TickCount < timeout)
            {
                // Each read yields one framed message or an empty string; an empty read leaves the
                // deadline where it was.
                string response = ReadResponse(300000);

                if (!string.IsNullOrEmpty(response))
                {
                    timeout = Environment.TickCount + 300000;
                    code = response.Substring(0, 4);

                    if (code == "M001")
                    {
                        ParseM001Response(response);
                    }
                    if (code == "M004")
                    {
                        ParseM004Response(response);
                    }

                    if (code == "P151" || code == "P251" || code == "P155" || code == "P051")
                    {
                        // In these final replies the response code sits at offsets 10-12 and a
                        // 16-character operator message at 13-28, so the message must be at least
                        // 29 characters long.
                        responseCode = response.Substring(10, 3);
                        res.OperatorMessage = response.Substring(13, 16);
                        res.IsContactless = (code == "P155");
                        _state.Processing(res.OperatorMessage);
                    }

                    // M00E also ends the wait, but because it is not in the success list below it
                    // leaves Success false unless a receipt was kept.
                    if (code == "P151" || code == "P251" || code == "P155" || code == "P051" || code == "M00E")
                    {
                        waiting = false;
                    }
                }
                else
                {
                    // Clearing the code on an empty read keeps an old M011 from starting recovery
                    // a second time.
                    code = string.Empty;
                }

                // if is in receive timeout or tpa has connection error -> start do the recovery attempts
                if ((Environment.TickCount > timeout || code == "M011") && waiting == true)
                {
                    // Recovery runs only while still waiting. If the first reconnect fails, the
                    // user is asked to replug the cable, and after two seconds one more attempt is
                    // made before the operation is aborted.
                    DoRecoveryMode();

                    // recovered connection
                    if (IsConnected())
                    {
                        res.CustomerReceipt = string.Empty;
                        res.MerchantReceipt = string.Empty;

                        this._state.Processing("LIGAÇÃO RESTABELECIDA.\n\nSERÁ IMPRESSO O ÚLTIMO TALÃO PARA CONFIRMAÇÃO DO PAGAMENTO");

                        // After reconnecting, M00505 is sent; with print mode 1 the code then
                        // waits up to 60 seconds for M005, storing any M004 receipts through
                        // WaitResponse.
                        SendMsg("M00505");
                        if (IsConnected() && WaitACK())
                        {
                            if (_printMode == 1)
                            {
                                WaitResponse("M005", 60000);
                            }
                        }
                    }
                    else
                    {
                        this._state.Processing("SEM LIGAÇÃO AO TPA\nDESLIGUE O CABO E VOLTE A LIGAR.\n\nPRESSIONE OK PARA CONTINUAR");
                        Thread.Sleep(2000);
                        DoRecoveryMode();
                        if (IsConnected())
                        {
                            res.CustomerReceipt = string.Empty;
                            res.MerchantReceipt = string.Empty;

                            this._state.SetCustomerReceipt(string.Empty)
                                .SetMerchantReceipt(string.Empty)
                                .Processing("LIGAÇÃO RESTABELECIDA.\n\nSERÁ IMPRESSO O ÚLTIMO TALÃO PARA CONFIRMAÇÃO DO PAGAMENTO");

                            SendMsg("M00505");
                            if (IsConnected() && WaitACK())
                            {
                                if (_printMode == 1)
                                {
                                    WaitResponse("M005", 60000);
                                }
                            }
                        }
                        else
                        {
                            this._state.SetCustomerReceipt(string.Empty)
                                .SetMerchantReceipt(string.Empty)
                                .Processing("IMPOSSÍVEL RESTABELECER A LIGAÇÃO\n\nOPERAÇÃO ABORTADA");

                            res.CustomerReceipt = string.Empty;
                            res.MerchantReceipt = string.Empty;

                            waiting = false;
                        }
                    }

                    // A live connection after recovery ends the loop here, with the receipts
                    // emptied, instead of waiting for the original final reply.
                    if (IsConnected() & waiting)
                    {
                        res.CustomerReceipt = string.Empty;
                        res.MerchantReceipt = string.Empty;
                        waiting = false;
                    }
                }

                Thread.Sleep(100);
            }

            // && binds tighter than ||, so Success is true when the final code was P151, P251 or
            // P155 with response 000, or when either receipt holds text; for example, P051 with
            // 000 alone gives false.
            res.Success = (code == "P151" || code == "P251" || code == "P155") && responseCode == "000" || (!string.IsNullOrEmpty(res.MerchantReceipt) || !string.IsNullOrEmpty(res.CustomerReceipt));

            // On success the state receives any receipts and the operator message from the final
            // reply.
            if (res.Success)
            {
                if (!string.IsNullOrEmpty(res.MerchantReceipt))
                {
                    _state.SetMerchantReceipt(res.MerchantReceipt);
                }
                if (!string.IsNullOrEmpty(res.CustomerReceipt))
                {
                    _state.SetCustomerReceipt(res.CustomerReceipt);
                }
                _state.Success(res.OperatorMessage);
            }
        }

        return res;
    }
    /// <summary>
    /// Decodes P101, P001, P102, P142 and P042 replies. Only a P142 with response 000 has its
    /// period data and groups read, and a non-blank printer text adds contracts parsed from a
    /// printed report.
    /// </summary>
    private CloseOpenResponse ParsePeriodResponse(string rawMessage, string printerText)
    {
        CloseOpenResponse response = new CloseOpenResponse();

        string sCode = string.Empty;
        string sResponseCode = string.Empty;
        string sOperatorMessage = string.Empty;

        /// Transactions -------------
        int psnNumTransactionsGroup = 0;
        int psnNumContractsGroup = 0;
        int numTransactions = 0;

        int iPartial = 0;

        /// Total Commission and Total Amount
        decimal dTotalComission = 0;
        decimal dTotalAmount = 0;

        response.Transactions = new List<Transaction>();
        response.Contracts = new List<Contract>();

        // The reply arrives with its code at index zero; one leading character is added so the
        // offsets below line up.
        rawMessage = " " + rawMessage;
        sCode = rawMessage.Substring(1, 4);

        if (sCode == "P101" || sCode == "P001" || sCode == "P102" || sCode == "P142" || sCode == "P042")
        {
            // With the added leading character, the response code is at 11-13 and the 16-character
            // operator message at 14-29, the same places that Confirm reads at 10 and 13 in
            // unshifted text.
            sResponseCode = rawMessage.Substring(11, 3);
            sOperatorMessage = rawMessage.Substring(14, 16);
        }

        if (sCode == "P142" && sResponseCode == "000")
        {
            // Common parsing
            response.NumPeriod = rawMessage.Substring(38, 3);
            response.NumTrx = rawMessage.Substring(41, 3);
            response.NumMsg = rawMessage.Substring(44, 3);
            response.IdTPA = rawMessage.Substring(30, 8);

            // Offset 47 holds a flag. Only '1' leads to the group counts at 98-99 and 100-101
            // being parsed; otherwise both lists stay empty and the totals stay 0.
            if (rawMessage[47] == '1') // Totalizadores Actualizados
            {
                psnNumTransactionsGroup = int.Parse(rawMessage.Substring(98, 2));
                psnNumContractsGroup = int.Parse(rawMessage.Substring(100, 2));

                response.Transactions = new List<Transaction>();
                for (int j = 0; j < psnNumTransactionsGroup; j++)
                {
                    // Transaction groups are 23 characters each starting at 102: 10 for the
                    // description, 3 for the count and 10 for the amount, so the second group
                    // starts at 125.
                    iPartial = (102 + (j * 23));

                    Transaction transaction = new Transaction()
                    {
                        Description = rawMessage.Substring(iPartial, 10),
                        TotalTransactions = int.Parse(rawMessage.Substring(iPartial + 10, 3)),
                        AmountTotal = decimal.Parse(rawMessage.Substring(iPartial + 13, 10))
                    };
                    response.Transactions.Add(transaction);
                    numTransactions += transaction.TotalTransactions;
                }

                response.Contracts = new List<Contract>();
                for (int j = 0; j < psnNumContractsGroup; j++)
                {
                    // Contract groups follow the transaction groups and take 33 characters each:
                    // 10 description, 3 count, a sign character, 10 amount digits, a sign
                    // character and 8 commission digits. With 2 transaction groups the first
                    // contract starts at 148 and the second at 181.
                    iPartial = (102 + (23 * psnNumTransactionsGroup)) + (j * 33);

                    Contract contract = new Contract()
                    {
                        Description = rawMessage.Substring(iPartial, 10),
                        TotalTransactions = int.Parse(rawMessage.Substring(iPartial + 10, 3)),
                        TotalAmount = (rawMessage[iPartial + 13] == '-') ?
                                (-decimal.Parse(rawMessage.Substring(iPartial + 14, 10))) :
                                decimal.Parse(rawMessage.Substring(iPartial + 14, 10)),
                        TotalComission = ((rawMessage[iPartial + 24] == '-') ?
                            (-decimal.Parse(rawMessage.Substring(iPartial + 25, 8))) :
                            decimal.Parse(rawMessage.Substring(iPartial + 25, 8)))
                    };
                    response.Contracts.Add(contract);
                }

                // The totals come from the contract groups only; the amounts of the transaction
                // groups are not added to them.
                foreach (Contract contract in response.Contracts)
                {
                    numTransactions += contract.TotalTransactions;
                    dTotalComission += contract.TotalComission;
                    dTotalAmount += contract.TotalAmount;
                }
            }
        }

        // The printed report is scanned from the first CREDITOS DIFERIDOS to the next TPA
        // DESATIVADO. Both markers must be present, because a missing one makes IndexOf return -1
        // and the following calls throw.
        if (!string.IsNullOrWhiteSpace(printerText))
        {
            var index = printerText.IndexOf("CREDITOS DIFERIDOS");
            var finalIndex = printerText.IndexOf("TPA DESATIVADO", index);

            string[] sLines = printerText.Substring(index, finalIndex - index).Split('\n');

            string line1 = string.Empty;
            string line2 = string.Empty;
            string line3 = string.Empty;

            foreach (var item in sLines)
            {
                if (!item.Contains("CREDITOS DIFERIDOS"))
                {
                    // Lines are collected in order: a description line, which is the first line
                    // whose trimmed length exceeds 15 characters, then a VALOR line, then a DESC.:
                    // line.
                    if (line1 == string.Empty && item.Trim().Length > 15)
                    {
                        line1 = item;
                    }
                    else if (line1 != string.Empty && item.Contains("VALOR"))
                    {
                        line2 = item;
                    }
                    else if (line1 != string.Empty && item.Contains("DESC.:"))
                    {
                        line3 = item;
                    }

                    if (line1 != string.Empty && line2 != string.Empty && line3 != string.Empty)
                    {
                        // The last three characters of the description line hold the count and the
                        // rest holds the description. The value and discount are the text before
                        // the first '+' with the label removed, scaled by 100; for example 'VALOR
                        // 25 +' gives 25, stored as 2500.
                        var desc = line1.Substring(0, line1.Length - 3).Trim();
                        var qty = line1.Substring(line1.Length - 3, 3).Trim();

                        var valor = line2.Substring(0, line2.IndexOf('+')).Replace("VALOR", "").Trim();
                        var desc2 = line3.Substring(0, line3.IndexOf('+')).Replace("DESC.:", "").Trim();

                        var tot = decimal.Parse(valor) * 100;
                        var tapj = decimal.Parse(desc2) * 100;

                        Contract c = new Contract()
                        {
                            Description = desc,
                            TotalTransactions = int.Parse(qty),
                            TotalAmount = tot,
                            TotalComission = tapj,
                        };

                        // These contracts are appended after any P142 contracts and are not added
                        // to the totals.
                        response.Contracts ??= new List<Contract>();

                        response.Contracts.Add(c);

                        // Clearing the three lines lets the next description line start another
                        // contract.
                        line1 = string.Empty;
                        line2 = string.Empty;
                        line3 = string.Empty;
                    }
                }
            }
        }

        response.CommandCode = sCode;
        response.ResponseCode = sResponseCode;
        response.OperatorMessage = sOperatorMessage;
        // The totals are formatted with decimal.ToString under the current culture.
        response.TotalCommission = dTotalComission.ToString();
        response.TotalAmount = dTotalAmount.ToString();

        return response;
    }

    /// <summary>
    /// Reads the M000 layout: response code at 4-6, operator message at 7-22, a 20-character
    /// profile at 23-42 and the status character at 43. Any other code leaves every field null, and
    /// an exception, such as one from a null or too short reply, returns the object as filled so
    /// far.
    /// </summary>
    private StatusResponse ParseStatusResponse(string rawMessage)
    {
        StatusResponse response = new StatusResponse();

        try
        {
            string code = rawMessage.Substring(0, 4);
            if (code == "M000")
            {
                string responseCode = rawMessage.Substring(4, 3);
                string operatorMessage = rawMessage.Substring(7, 16);
                string profileDescription = rawMessage.Substring(23, 20);
                string posStatus = rawMessage.Substring(43, 1);

                response.CommandCode = code;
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

    /// <summary>
    /// Decodes an M001 display update into its code, a three-character response code and a
    /// 16-character text at 7-22, then forwards the text to the state as progress. For non-blank
    /// input with another code, that call still happens with the text null.
    /// </summary>
    private M001Response ParseM001Response(string response)
    {
        M001Response m001 = new M001Response();
        if (string.IsNullOrWhiteSpace(response))
        {
            return m001;
        }

        string sCode = response.Substring(0, 4);
        if (sCode == "M001")
        {
            string sDisplayCommandCode = response.Substring(0, 4);
            string sDisplayResponseCode = response.Substring(4, 3);
            string sDisplayOperatorMessage = response.Substring(7, 16);

            m001.CommandCode = sDisplayCommandCode;
            m001.ResponseCode = sDisplayResponseCode;
            m001.DisplayText = sDisplayOperatorMessage;
        }

        this._state.Processing(m001.DisplayText);

        return m001;
    }

    /// <summary>
    /// Splits an M004 into a two-character receipt type and the rest as printer text. Type 01
    /// replaces the merchant receipt and 02 the customer receipt, and any other type only reports
    /// ACCEPTED; the length check only chooses which line is logged.
    /// </summary>
    private M004Response ParseM004Response(string response)
    {
        M004Response m004 = new M004Response();
        if (string.IsNullOrWhiteSpace(response))
        {
            return m004;
        }

        string sCode = response.Substring(0, 4);
        if (sCode == "M004")
        {
            m004.CommandCode = response.Substring(0, 4);
            m004.ReceiptType = response.Substring(4, 2);
            m004.PrinterText = response.Substring(6);
        }
        if (!string.IsNullOrWhiteSpace(m004.PrinterText))
        {
            if (m004.ReceiptType == "01")
            {
                this._state.SetMerchantReceipt(m004.PrinterText);
            }
            if (m004.ReceiptType == "02")
            {
                this._state.SetCustomerReceipt(m004.PrinterText);
            }
            this._state.Processing("ACCEPTED");

            if (m004.PrinterText.Length < 1000)
            {
                this._logger.Information($"::PRINTER:: Final message received");
            }
            else
            {
                this._logger.Information($"::PRINTER:: Add intermediate message to print buffer.");
            }
        }

        return m004;
    }
    /// <summary>
    /// Needs at least 50 characters, since the fields run without gaps from the code to the
    /// 8-character amount at 42-49.
    /// </summary>
    private static M025Response ParseM025Response(string rawMessage)
    {
        M025Response m025 = new M025Response();
        if (string.IsNullOrWhiteSpace(rawMessage))
        {
            return m025;
        }

        string sCode = rawMessage.Substring(0, 4);
        if (sCode == "M025")
        {
            m025.CommandCode = sCode;
            m025.CommandVersion = rawMessage.Substring(4, 2);
            m025.ControlNumber = rawMessage.Substring(6, 3);
            m025.OriginalMessageCode = rawMessage.Substring(9, 4);
            m025.PosIdentification = rawMessage.Substring(13, 8);
            m025.AccountPeriodNumber = rawMessage.Substring(21, 3);
            m025.TransactionSequenceNumber = rawMessage.Substring(24, 3);
            m025.ReceiptFormat = rawMessage.Substring(27, 1);
            m025.ResponseDateTime = rawMessage.Substring(28, 14);
            m025.Amount = rawMessage.Substring(42, 8);
        }

        return m025;
    }

    /// <summary>
    /// Calls ReadResponse with 5000 until a message with code RCOD arrives or WAITFOR milliseconds
    /// pass. It returns the last read, which after a timeout may be empty or carry another code;
    /// sCode keeps the last non-empty code across empty reads. Any M004 seen on the way is stored
    /// as a receipt.
    /// </summary>
    private string WaitResponse(string RCOD, int WAITFOR)
    {
        int timeout = Environment.TickCount + WAITFOR;
        string response = string.Empty;
        string sCode = string.Empty;

        do
        {
            response = ReadResponse(5000);

            if (!string.IsNullOrWhiteSpace(response))
            {
                sCode = response.Substring(0, 4);

                this._logger.Information($"::WaitResponse:: {response}");

                if (sCode == "M004")
                {
                    ParseM004Response(response);
                }
            }
        } while (sCode != RCOD && Environment.TickCount < timeout);

        return response;
    }
    /// <summary>
    /// Callers check IsConnected afterwards to learn whether the reconnect worked.
    /// </summary>
    private void DoRecoveryMode()
    {
        // inform the user about the problem
        this._state.Processing("A RESTABELECER LIGAÇÃO...");

        // wait 2 second to inform the user
        Thread.Sleep(2000);

        // attempt to restablish communications with the TPA
        Connect();

        // wait 2 second to inform the user
        Thread.Sleep(2000);
    }

    /// <summary>
    /// XORs the low byte of every character; for example 'A' (0x41) and 'B' (0x42) give 0x03.
    /// Characters above 0xFF lose their high byte.
    /// </summary>
    private static byte Lrc(string s)
    {
        byte lrc = 0;

        foreach (char t in s)
        {
            lrc ^= (byte)t;
        }

        return lrc;
    }

    /// <summary>
    /// Scans the bytes that ReadBuffer left in _bufferRead: the first 0x02 opens a frame, the text
    /// up to the next 0x03 is kept, and the LRC after it is neither kept nor checked. Bytes before
    /// the 0x02 and after the 0x03 are dropped, and a non-empty frame is acknowledged at once. On
    /// an exception it logs, waits one second and returns whatever had been built.
    /// </summary>
    protected override string ReadResponse(int READ_TIMEOUT)
    {
        string response = string.Empty;
        bool stxFound = false;

        _logger.Information("<<RCVD_START<<");

        try
        {
            // A lost connection is reopened before reading, so the polling loops reconnect on
            // their own.
            if (!IsConnected())
            {
                response = string.Empty;
                stxFound = false;
                Connect();
            }

            if (_serialPort.DataBits > 0)
            {
                ReadBuffer();

                if (_bufferRead.Any())
                {
                    foreach (byte b in _bufferRead)
                    {
                        char chr = (char)b;

                        // Only the first 0x02 resets the text, so a later 0x02 inside the same
                        // frame is kept as a character.
                        if (chr == 0x02 && stxFound == false)
                        {
                            response = string.Empty;
                            stxFound = true;
                            continue;
                        }
                        if (chr == 0x03 && stxFound == true)
                        {
                            // Answer do not incloude LRC
                            break;
                        }

                        if (stxFound) { response += chr; }
                    }
                }
            }

            if (!string.IsNullOrEmpty(response))
            {
                _logger.Information(">>SEND_ACK>>");
                _serialPort.Write(ACK.ToString());
                _logger.Information("<<RCVD_FINISH<< " + response);
            }
        }
        catch
        {
            _logger.Information("<<RCVD_EXCEPTION<<");
            Thread.Sleep(1000);
        }

        return response;
    }

    /// <summary>
    /// Frames the message as STX, text, ETX and then the LRC of the text plus ETX; STX is not part
    /// of the checksum.
    /// </summary>
    protected override string FormatMsg(string msg)
    {
        string msg1 = $"{msg}{ETX}";

        return $"{STX}{msg1}{(char)Lrc(msg1)}";
    }

    /// <summary>
    /// Sends the status request with the print mode digit and waits one second. With onlyActivate
    /// it returns true without reading, so the reply may reach a later ReadResponse loop. Otherwise
    /// it reads one message and reports failure unless it decodes as M000 with response 000 and
    /// status 2; with the connection down it returns false without notifying the state.
    /// </summary>
    protected override bool GetStatus(bool onlyActivate = false)
    {
        bool res = false;

        SendMsg("M00005KK0200" + _printMode.ToString() + "0");
        Thread.Sleep(1000);

        if (onlyActivate)
        {
            return true;
        }

        if (IsConnected())
        {
            StatusResponse Status = ParseStatusResponse(ReadResponse(15000));

            res = (Status.ResponseCode == "000" && Status.PosStatus == "2");

            if (!res)
            {
                this._state.Failure("TPA fora de serviço");
                this._logger.Information($"==NOTIFY_OUT_OF_SERVICE==");
                return false;
            }
            else
            {
                this._logger.Information($"==NOTIFY_IN_SERVICE==");
            }
        }

        return res;
    }
    protected override bool Idle()
    {
        return true;
    }

    /// <summary>
    /// Checks status, sends the purchase and, after the ACK, polls until five minutes pass with no
    /// message. An M025 hands control to Confirm, which answers and reads the final result itself,
    /// and this loop then stops. A final code without an M025, an M00E, a timeout or an M011 leaves
    /// success false. The finally block disconnects on every path, including the early return.
    /// </summary>
    public override async Task Purchase(int cents)
    {
        try
        {
            bool success = false; // result of the purchase

            if (GetStatus())
            {
                SendMsg(IngenicoRequest.GetPurchaseCommand(_printMode, cents));
                if (IsConnected())
                {
                    if (WaitACK())
                    {
                        string x2 = String.Empty;

                        //wait on response
                        bool waiting = true;
                        int timeout = Environment.TickCount + 300000;
                        string response = string.Empty;

                        while (waiting && Environment.TickCount < timeout)
                        {
                            response = ReadResponse(300000);

                            if (!string.IsNullOrEmpty(response))
                            {
                                timeout = Environment.TickCount + 300000;
                                x2 = response.Substring(0, 4);
                                if (x2 == "M001")
                                {
                                    ParseM001Response(response);
                                }
                                if (x2 == "M025" || x2 == "P151" || x2 == "P251" || x2 == "P155" || x2 == "P051" || x2 == "M00E")
                                {
                                    waiting = false;
                                }

                                if (x2 == "M025")
                                {
                                    M025Response p = ParseM025Response(response);

                                    // A ReceiptFormat other than 0 adds a message to the state
                                    // after the confirmation that asks for the customer's
                                    // signature.
                                    bool forcePrinterMerchantReceipt = (p.ReceiptFormat != "0");

                                    ConfirmResponse res = Confirm(true, forcePrinterMerchantReceipt);

                                    success = res.Success;

                                    if (success)
                                    {
                                        if (!string.IsNullOrEmpty(res.MerchantReceipt))
                                        {
                                            _state.SetMerchantReceipt(res.MerchantReceipt);
                                        }
                                        if (!string.IsNullOrEmpty(res.CustomerReceipt))
                                        {
                                            _state.SetCustomerReceipt(res.CustomerReceipt);
                                        }
                                        _state.Success(res.OperatorMessage);
                                    }

                                    if (forcePrinterMerchantReceipt)
                                    {
                                        _state.Success("NECESSÁRIO ASSINATURA DO CLIENTE");
                                    }
                                }
                            }
                            else
                            {
                                x2 = string.Empty;
                            }

                            // if is in receive timeout or tpa has connection error -> start do the recovery attempts
                            if ((Environment.TickCount > timeout || x2 == "M011") && waiting == true)
                            {
                                // Here a timeout or M011 is not retried: the connection is
                                // reopened and the purchase counts as failed.
                                DoRecoveryMode();

                                success = false;
                                waiting = false;
                            }

                            Thread.Sleep(100);
                        }

                        // The state is then given the last raw message as a final success or
                        // failure, after any updates that Confirm made.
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
            else
            {
                return;
            }
        }
        finally
        {
            await Task.CompletedTask;
            Disconnect();
        }
    }
    /// <summary>
    /// Sends a refund only when reference is non-empty; otherwise, as with a failed status check,
    /// it returns without updating the state. The five-minute window is counted from the start and
    /// is not renewed by incoming messages.
    /// </summary>
    public override async Task Refund(string reference, int returnAmountCents)
    {
        bool success = false;

        if (!GetStatus())
        {
            return;
        }

        if (!string.IsNullOrEmpty(reference))
        {
            SendMsg(IngenicoRequest.GetRefundCommand(reference, returnAmountCents));
            if (IsConnected())
            {
                if (WaitACK())
                {
                    bool waiting = true;
                    int timeout = Environment.TickCount + 300000;
                    string sCode = string.Empty;
                    string responseCode = string.Empty;
                    string response = string.Empty;

                    while (waiting && Environment.TickCount <= timeout)
                    {
                        response = ReadResponse(300000);

                        if (!string.IsNullOrEmpty(response))
                        {
                            sCode = response.Substring(0, 4);
                            // The response code is read at 10-12 from every message, so each
                            // message must be at least 13 characters long.
                            responseCode = response.Substring(10, 3);

                            if (sCode == "M001")
                            {
                                ParseM001Response(response);
                            }
                            if (sCode == "M004")
                            {
                                ParseM004Response(response);
                            }
                            if (sCode == "M025")
                            {
                                // The M025 is answered with M025000, and the refund counts as
                                // successful only if that answer is acknowledged; the final P161,
                                // P261 or P061 code itself is not checked.
                                SendMsg("M025000");
                                success = WaitACK();
                            }
                            if (sCode == "P161" || sCode == "P261" || sCode == "P061" || sCode == "M00E")
                            {
                                waiting = false;
                            }
                        }
                        else
                        {
                            sCode = "";
                        }
                        Thread.Sleep(100);
                    }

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
        await Task.CompletedTask;
    }
    /// <summary>
    /// Opens the supervisor menu with M00501 after a status check that only activates. Each
    /// WaitResponse waits up to 10 seconds for M005 but returns any last message, so any non-empty
    /// reply ends the wait as a success. It keeps retrying while connected, so the failure text is
    /// reached only if the ACK fails or the connection drops.
    /// </summary>
    public override async Task SupervisorMode()
    {
        try
        {
            if (GetStatus(true))
            {
                SendMsg("M00501");

                if (IsConnected())
                {
                    if (WaitACK())
                    {
                        string response = string.Empty;

                        this._state.Processing("MENU SUPERVISOR");

                        do
                        {
                            response = WaitResponse("M005", 10000);

                            if (!string.IsNullOrEmpty(response))
                            {
                                _state.Success(response);
                                return;
                            }

                            Thread.Sleep(1000);
                        } while (string.IsNullOrEmpty(response) && IsConnected());
                    }
                }

                _state.Failure("TPA não respondeu correctamente");
            }
        }
        finally
        {
            await Task.CompletedTask;
            Disconnect();
        }
    }
    /// <summary>
    /// Sends the opening command and reads until a period reply, M00E or M011, or 60 seconds of
    /// silence. P101 and P102 count as success, while P001 is parsed and shown but still counts as
    /// failure. On failure the state gets the parsed operator message if there is one, and a fixed
    /// text otherwise.
    /// </summary>
    public override async Task OpenPeriod()
    {
        try
        {
            CloseOpenResponse close = new CloseOpenResponse();

            close.Success = false;
            if (GetStatus(true))
            {
                SendMsg("P001001001049782");

                if (IsConnected())
                {
                    if (WaitACK())
                    {
                        //wait on response
                        bool waiting = true;
                        int timeout = Environment.TickCount + 60000;
                        string sCode = string.Empty;

                        while (waiting && IsConnected() && Environment.TickCount < timeout)
                        {
                            string response = ReadResponse(60000);

                            if (!string.IsNullOrEmpty(response))
                            {
                                timeout = Environment.TickCount + 60000;
                                sCode = response.Substring(0, 4);

                                if (sCode == "M001")
                                {
                                    ParseM001Response(response);
                                }
                                else if (sCode == "M004")
                                {
                                    ParseM004Response(response);
                                }
                                else if (sCode == "P101" || sCode == "P001" || sCode == "P102")
                                {
                                    close = ParsePeriodResponse(response, "");

                                    _state.Success(close.OperatorMessage);
                                }

                                // M011 ends this wait without any recovery attempt.
                                if (sCode == "P101" || sCode == "P102" || sCode == "P001" || sCode == "M00E" || sCode == "M011")
                                {
                                    waiting = false;
                                }
                            }

                            Thread.Sleep(100);
                        }

                        close.Success = (sCode == "P101" || sCode == "P102");
                    }
                }

                if (!close.Success)
                {
                    this._state.Failure(!string.IsNullOrWhiteSpace(close.OperatorMessage) ? close.OperatorMessage : "TPA não respondeu correctamente");
                }
            }
        }
        finally
        {
            await Task.CompletedTask;
            Disconnect();
        }
    }
    /// <summary>
    /// Follows the same flow as OpenPeriod with the closing command; only P142 counts as success,
    /// and only then are the period groups and totals decoded.
    /// </summary>
    public override async Task ClosePeriod()
    {
        try
        {
            CloseOpenResponse close = new CloseOpenResponse();

            close.Success = false;
            if (GetStatus(true))
            {
                SendMsg("P042101001049782");

                if (IsConnected())
                {
                    if (WaitACK())
                    {
                        //wait on response
                        bool waiting = true;
                        int timeout = Environment.TickCount + 60000;
                        string sCode = string.Empty;

                        while (waiting && IsConnected() && Environment.TickCount < timeout)
                        {
                            string response = ReadResponse(60000);

                            if (!string.IsNullOrEmpty(response))
                            {
                                timeout = Environment.TickCount + 60000;
                                sCode = response.Substring(0, 4);

                                if (sCode == "M004")
                                {
                                    // The printer text of each M004 goes into CloseReceipt of the
                                    // current object, which a later P142 or P042 parse replaces.
                                    M004Response responseM4 = ParseM004Response(response);
                                    close.CloseReceipt = responseM4.PrinterText;
                                }
                                else if (sCode == "M001")
                                {
                                    ParseM001Response(response);
                                }
                                else if (sCode == "P142" || sCode == "P042")
                                {
                                    close = ParsePeriodResponse(response, "");

                                    _state.Success(close.OperatorMessage);
                                }

                                if (sCode == "P142" || sCode == "P042" || sCode == "M00E" || sCode == "M011")
                                {
                                    waiting = false;
                                }
                            }

                            Thread.Sleep(100);
                        }

                        close.Success = sCode == "P142";
                    }
                }

                if (!close.Success)
                {
                    this._state.Failure(!string.IsNullOrWhiteSpace(close.OperatorMessage) ? close.OperatorMessage : "TPA não respondeu correctamente");
                }
            }
        }
        finally
        {
            await Task.CompletedTask;
            Disconnect();
        }
    }

    /// <summary>
    /// Works like SupervisorMode with M00502, but decides the outcome after the loop: any non-empty
    /// reply counts as success and is passed to the state.
    /// </summary>
    public override async Task MaintenanceMode()
    {
        try
        {
            bool success = false;

            if (GetStatus(true))
            {
                SendMsg("M00502");

                string response = string.Empty;

                if (IsConnected() && WaitACK())
                {

                    this._state.Processing("MENU MANUTENÇÃO");

                    do
                    {
                        response = WaitResponse("M005", 10000);

                        Thread.Sleep(1000);
                    } while (response == string.Empty && IsConnected());

                    success = response != string.Empty;
                }
                else
                {
                    success = false;
                }

                if (success)
                {
                    _state.Success(response);
                    return;
                }

                _state.Failure("TPA não respondeu correctamente");
            }
        }
        finally
        {
            await Task.CompletedTask;
            Disconnect();
        }
    }
}
