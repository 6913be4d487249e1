/*
 * Wraps a myPOS payment terminal in a COM-visible class whose blocking calls return a success flag
 * plus text, although the terminal itself reports results through an event. Each public call sets
 * inTransaction, sends the terminal request, then spins until ProcessResult (the
 * ProcessingFinished handler) stores the status and transaction data and clears the flag. Connect
 * creates the terminal and wires the handlers, so it must run before GetStatus or Purchase, which
 * use the terminal field without a null check. Purchase turns the stored transaction data into a
 * 32-column Portuguese receipt, and every terminal event is appended to a daily log file beside
 * the assembly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using myPOS;

namespace ZSmyPOSLibrary
{
    /// <summary>
    /// COM clients see an IUnknown-based interface; every method reports success as its return
    /// value and details through out strings.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E3F3F515-6630-48F5-B8D3-51A41F9177E4")]
    public interface IMyPOS
    {
        /// <summary>
        /// The port number becomes a device name by prefixing "COM", so 3 opens "COM3".
        /// </summary>
        bool Connect(int port, out string error);
        bool GetStatus(out string status);
        bool Purchase(int amount, out string receipt, out string error);
    }

    public class MyPOS : IMyPOS
    {
        /// <summary>
        /// Created lazily by Connect and reused by later calls.
        /// </summary>
        private myPOSTerminal terminal;
        /// <summary>
        /// Set before each terminal request and cleared only by ProcessResult; the spin waits in
        /// the public methods block on it.
        /// </summary>
        private bool inTransaction = false;
        /// <summary>
        /// Status of the most recent ProcessingFinished event; all three public methods derive
        /// their result from it.
        /// </summary>
        private TransactionStatus lastStatus;
        /// <summary>
        /// Replaced only when a result carries transaction data, so it can still hold an earlier
        /// transaction's data.
        /// </summary>
        private TransactionData lastTransactionData;

        public bool Connect(int port, out string error)
        {
            error = string.Empty;
            try
            {
                // Handlers are attached only when the terminal is first created, so repeated
                // Connect calls do not add duplicate subscriptions that would log each event
                // twice.
                if (terminal == null)
                {
                    terminal = new myPOSTerminal();
                    terminal.ProcessingFinished += new ProcessingResultHandler(ProcessResult);
                    terminal.Log += new myPOSTerminal.LogHandler(WriteLog);
                    terminal.SetLanguage(Language.PT);
                }

                // The flag is raised before Initialize; raising it afterwards could overwrite a
                // completion that had already cleared it and leave the wait below spinning.
                inTransaction = true;
                terminal.Initialize("COM" + port.ToString());
                // No timeout is given, so this blocks until ProcessResult runs.
                SpinWait.SpinUntil(() => !inTransaction);

                // Both APPROVED and INITIALIZED count as success.
                return lastStatus == TransactionStatus.APPROVED || lastStatus == TransactionStatus.INITIALIZED;
            }
            catch (Exception ex)
            {
                // Any exception from creating or initializing the terminal is reported through
                // error instead of propagating to the COM caller.
                error = ex.Message;
                return false;
            }
        }

        private string GetCurrentPath()
        {
            // CodeBase is a URI; its Path stays escaped until UnescapeDataString turns sequences
            // such as %20 back into spaces, and GetDirectoryName then drops the file name.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }

        /// <summary>
        /// Opens, appends to and closes a per-day file named from the local date in yyyyMMdd form,
        /// creating the logs folder when needed.
        /// </summary>
        protected void WriteLog(string msg)
        {
            DateTime currentTime = DateTime.Now;
            string date = currentTime.ToString("yyyyMMdd");
            string path = GetCurrentPath() + @"\logs\";

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            using (StreamWriter logFile = File.AppendText(path + "myPOS_" + date + "_EventLog.txt"))
            {
                // Each entry is prefixed with the current local time.
                msg = msg.Insert(0, "[" + DateTime.Now.ToString() + "] - ");
                logFile.WriteLine(msg);
            }
        }

        /// <summary>
        /// Builds a readable dump of the event for the log, stores the status and data, then
        /// releases the waiting call.
        /// </summary>
        protected void ProcessResult(ProcessingResult r)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("Processing \"{0}\" finished\r\n", r.Method.ToString());
            sb.AppendFormat("Status: \"{0}\"\r\n", r.Status.ToString());

            lastStatus = r.Status;

            if (null != r.TranData)
            {
                sb.AppendFormat("\r\nTransaction data:\r\n");
                sb.AppendFormat("Type: {0}\r\n", r.TranData.Type);
                sb.AppendFormat("Amount: {0}\r\n", r.TranData.Amount);
                sb.AppendFormat("Currency: {0}\r\n", r.TranData.Currency.ToString());
                sb.AppendFormat("Approval: {0}\r\n", r.TranData.Approval);
                sb.AppendFormat("Auth code: {0}\r\n", r.TranData.AuthCode);
                sb.AppendFormat("Preauth Code: {0}\r\n", r.TranData.PreauthCode);
                sb.AppendFormat("RRN: {0}\r\n", r.TranData.RRN);
                sb.AppendFormat("Date: {0}\r\n", r.TranData.TransactionDate.ToString("dd.MM.yyyy"));
                sb.AppendFormat("Time: {0}\r\n", r.TranData.TransactionDate.ToString("HH:mm:ss"));
                sb.AppendFormat("Terminal ID: {0}\r\n", r.TranData.TerminalID);
                sb.AppendFormat("Merchant ID: {0}\r\n", r.TranData.MerchantID);
                sb.AppendFormat("Merchant Name: {0}\r\n", r.TranData.MerchantName);
                sb.AppendFormat("Merchant Address Line 1: {0}\r\n", r.TranData.MerchantAddressLine1);
                sb.AppendFormat("Merchant Address Line 2: {0}\r\n", r.TranData.MerchantAddressLine2);
                sb.AppendFormat("PAN Masked: {0}\r\n", r.TranData.PANMasked);
                sb.AppendFormat("Emboss Name: {0}\r\n", r.TranData.EmbossName);
                sb.AppendFormat("AID: {0}\r\n", r.TranData.AID);
                sb.AppendFormat("AID Name: {0}\r\n", r.TranData.AIDName);
                sb.AppendFormat("STAN: {0}\r\n", r.TranData.Stan);
                sb.AppendFormat("Signature Required: {0}\r\n", r.TranData.SignatureRequired ? "Yes" : "No");

                // Copies the fields the receipt uses; a null AIDName is stored as an empty string.
                lastTransactionData = new TransactionData
                {
                    Amount = r.TranData.Amount,
                    MerchantName = r.TranData.MerchantName,
                    MerchantAddressLine1 = r.TranData.MerchantAddressLine1,
                    MerchantAddressLine2 = r.TranData.MerchantAddressLine2,
                    TerminalID = r.TranData.TerminalID,
                    MerchantID = r.TranData.MerchantID,
                    TransactionDate = r.TranData.TransactionDate,
                    AIDName = r.TranData.AIDName ?? "",
                    PANMasked = r.TranData.PANMasked,
                    EmbossName = r.TranData.EmbossName,
                    SignatureRequired = r.TranData.SignatureRequired,
                    Stan = r.TranData.Stan,
                    AuthCode = r.TranData.AuthCode,
                    RRN = r.TranData.RRN,
                    AID = r.TranData.AID,
                    Currency = r.TranData.Currency
                };
            }

            WriteLog(sb.ToString());
            // Cleared last so the waiting method only resumes after status and data are stored.
            inTransaction = false;
        }

        public bool GetStatus(out string status)
        {
            inTransaction = true;
            RequestResult result = terminal.GetStatus();

            // These codes mean the request was not accepted, so no completion is awaited and the
            // code name is returned as the status.
            if(result == RequestResult.FAILED_SERIAL_PORT ||
                result == RequestResult.FAILEDUNKNOWN ||
                result == RequestResult.FAILED)
            {
                status = result.ToString();
                return false;
            }

            SpinWait.SpinUntil(() => !inTransaction);

            status = lastStatus.ToString();
            return lastStatus == TransactionStatus.APPROVED || lastStatus == TransactionStatus.INITIALIZED;
        }

        /// <summary>
        /// amount is in cents: 1250 becomes 12.5 euros through the division by 100.0.
        /// </summary>
        public bool Purchase(int amount, out string receipt, out string error)
        {
            string data = string.Empty;
            receipt = string.Empty;

            inTransaction = true;
            RequestResult result = terminal.Purchase(amount / 100.0, Currencies.EURO, data);

            if(result == RequestResult.FAILED_SERIAL_PORT ||
                result == RequestResult.FAILEDUNKNOWN ||
                result == RequestResult.FAILED)
            {
                error = result.ToString();
                return false;
            }

            SpinWait.SpinUntil(() => !inTransaction);

            // error carries the status name even on success.
            error = lastStatus.ToString();
            if(lastStatus == TransactionStatus.APPROVED || lastStatus == TransactionStatus.INITIALIZED)
            {
                // The receipt is built only for a successful status with stored data; otherwise it
                // stays empty.
                if (null != lastTransactionData)
                {
                    try
                    {
                        StringBuilder sb = new StringBuilder();
                        // receipt is still empty here, so padding it yields a row of 32 '='
                        // characters.
                        sb.AppendLine(receipt.PadLeft(32, char.Parse("=")));
                        // Centers the name in 32 columns: a 10-character name is left-padded to
                        // 21, then right-padded to 32, giving 11 spaces each side. A null name
                        // writes an empty line.
                        sb.AppendLine(lastTransactionData.MerchantName?.PadLeft((32 + lastTransactionData.MerchantName.Length) / 2).PadRight(32));
                        sb.AppendLine(receipt.PadLeft(32, char.Parse("=")));
                        sb.AppendLine(string.Empty);
                        sb.AppendLine(lastTransactionData.MerchantAddressLine1);
                        sb.AppendLine(lastTransactionData.MerchantAddressLine2);
                        sb.AppendLine("TERMINAL ID:" + lastTransactionData.TerminalID?.PadLeft(20));
                        sb.AppendLine("MERCHANT ID:" + lastTransactionData.MerchantID?.PadLeft(20));
                        // "DATA: " plus the date fills 16 columns and the time part is padded to
                        // 16, filling 32.
                        sb.AppendLine("DATA: " + lastTransactionData.TransactionDate.ToString("dd/MM/yyyy") + ("HORA: " + lastTransactionData.TransactionDate.ToString("HH:mm:ss")).PadLeft(16));
                        sb.AppendLine(string.Empty);
                        sb.AppendLine(string.Empty);
                        sb.AppendLine(lastTransactionData.AIDName?.PadLeft((32 + lastTransactionData.AIDName.Length) / 2).PadRight(32));
                        sb.AppendLine(string.Empty);
                        sb.AppendLine("CARTÃO N : " + lastTransactionData.PANMasked);
                        sb.AppendLine(lastTransactionData.EmbossName);
                        sb.AppendLine("CARTÃO LIDO");
                        sb.AppendLine(string.Empty);
                        sb.AppendLine(string.Empty);
                        sb.AppendLine("PAGAMENTO".PadLeft(20).PadRight(32));
                        sb.AppendLine(string.Empty);
                        // The 8-character label plus a 24-wide amount field fills the 32 columns.
                        sb.AppendLine("MONTANTE" + ((lastTransactionData.Amount + " " + lastTransactionData.Currency.ToString()).PadLeft(24)));
                        sb.AppendLine(string.Empty);
                        sb.AppendLine(string.Empty);
                        sb.AppendLine("ASSINATURA " + (lastTransactionData.SignatureRequired ? "" : "NÃO ") + "REQUERIDA");
                        sb.AppendLine(string.Empty);
                        sb.AppendLine("TRANSAÇÃO:" + "APROVADO".PadLeft(22));
                        sb.AppendLine("STAN:" + lastTransactionData.Stan?.PadLeft(27));
                        sb.AppendLine("COD AUTENTICAÇÃO:" + lastTransactionData.AuthCode?.PadLeft(15));
                        sb.AppendLine("RRN:" + lastTransactionData.RRN?.PadLeft(28));
                        sb.AppendLine("AID:" + lastTransactionData.AID?.PadLeft(28));
                        sb.AppendLine(string.Empty);
                        sb.AppendLine(string.Empty);
                        sb.AppendLine("ACEITO A TRANSAÇÃO".PadLeft(25).PadRight(32));
                        sb.AppendLine(string.Empty);
                        sb.AppendLine("RETER RECIBO".PadLeft(22).PadRight(32));
                        sb.AppendLine(string.Empty);
                        // receipt is reassigned only after this block, so these rows are also all
                        // '='.
                        sb.AppendLine(receipt.PadLeft(32, char.Parse("=")));
                        sb.AppendLine("OBRIGADO!".PadLeft(20).PadRight(32));
                        sb.AppendLine(receipt.PadLeft(32, char.Parse("=")));
                        receipt = sb.ToString();
                    }
                    catch (Exception ex)
                    {
                        // A formatting failure leaves receipt empty and puts the message in error,
                        // but the return value still follows the terminal status.
                        error = ex.Message;
                    }
                }
            }

            return lastStatus == TransactionStatus.APPROVED || lastStatus == TransactionStatus.INITIALIZED;
        }
    }
}
