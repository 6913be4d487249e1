// Stand-in for the myPOS terminal SDK (not served here) with the terminal it drives: only the members the myPOS
// wrapper calls. Initialize takes the terminal's serial port (COM<n>); each request is answered on another thread
// through ProcessingFinished, as the device answers: Initialize and GetStatus with INITIALIZED, Purchase with an
// APPROVED transaction whose data are computed from the purchase (amount, currency, a running STAN, an authorisation
// code, RRN, date, the terminal's ids). A request before Initialize, or to a port that is not COM<n>, fails with
// FAILED_SERIAL_PORT; a purchase of no amount fails with FAILED.
using System;
using System.Threading.Tasks;

namespace myPOS
{
    public enum Language { PT }

    public enum Currencies { EURO }

    public enum Method { INITIALIZE, GET_STATUS, PURCHASE }

    public enum TransactionStatus { INITIALIZED, APPROVED }

    public enum RequestResult { PROCESSING, FAILED_SERIAL_PORT, FAILEDUNKNOWN, FAILED }

    public class TransactionData
    {
        public string Type { get; set; }
        public double Amount { get; set; }
        public Currencies Currency { get; set; }
        public string Approval { get; set; }
        public string AuthCode { get; set; }
        public string PreauthCode { get; set; }
        public string RRN { get; set; }
        public DateTime TransactionDate { get; set; }
        public string TerminalID { get; set; }
        public string MerchantID { get; set; }
        public string MerchantName { get; set; }
        public string MerchantAddressLine1 { get; set; }
        public string MerchantAddressLine2 { get; set; }
        public string PANMasked { get; set; }
        public string EmbossName { get; set; }
        public string AID { get; set; }
        public string AIDName { get; set; }
        public string Stan { get; set; }
        public bool SignatureRequired { get; set; }
    }

    public class ProcessingResult
    {
        public Method Method { get; set; }
        public TransactionStatus Status { get; set; }
        public TransactionData TranData { get; set; }
    }

    public delegate void ProcessingResultHandler(ProcessingResult r);

    public class myPOSTerminal
    {
        public delegate void LogHandler(string message);

        public event ProcessingResultHandler ProcessingFinished;
        public event LogHandler Log;

        private static readonly Random Codes = new Random();
        private string _port;
        private int _stan;
        private Language _language;

        public void SetLanguage(Language language) => _language = language;

        public void Initialize(string port)
        {
            Log?.Invoke($"Initialize {port} ({_language})");
            if (port == null || !port.StartsWith("COM") || !int.TryParse(port.Substring(3), out _)) return;
            _port = port;
            Answer(Method.INITIALIZE, TransactionStatus.INITIALIZED, null);
        }

        public RequestResult GetStatus()
        {
            if (_port == null) return RequestResult.FAILED_SERIAL_PORT;
            Answer(Method.GET_STATUS, TransactionStatus.INITIALIZED, null);
            return RequestResult.PROCESSING;
        }

        public RequestResult Purchase(double amount, Currencies currency, string reference)
        {
            if (_port == null) return RequestResult.FAILED_SERIAL_PORT;
            if (amount <= 0) return RequestResult.FAILED;
            Log?.Invoke($"Purchase {amount} {currency} {reference}");
            int stan = ++_stan;
            string code;
            lock (Codes) code = Codes.Next(100000, 999999).ToString();
            Answer(Method.PURCHASE, TransactionStatus.APPROVED, new TransactionData
            {
                Type = "PURCHASE",
                Amount = amount,
                Currency = currency,
                Approval = "00",
                AuthCode = code,
                RRN = DateTime.Now.ToString("yyMMdd") + stan.ToString("000000"),
                TransactionDate = DateTime.Now,
                TerminalID = "TERM" + _port.Substring(3).PadLeft(4, '0'),
                MerchantID = "MERCHANT01",
                MerchantName = "LOJA STANDIN",
                MerchantAddressLine1 = "RUA DO TERMINAL 1",
                MerchantAddressLine2 = "1000-001 LISBOA",
                PANMasked = "************4242",
                EmbossName = "CLIENTE",
                AID = "A0000000031010",
                AIDName = "VISA",
                Stan = stan.ToString("000000"),
                SignatureRequired = false,
            });
            return RequestResult.PROCESSING;
        }

        private void Answer(Method method, TransactionStatus status, TransactionData data) =>
            Task.Run(() => ProcessingFinished?.Invoke(new ProcessingResult { Method = method, Status = status, TranData = data }));
    }
}
