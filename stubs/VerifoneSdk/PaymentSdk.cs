// Stand-in for the card terminal vendor's payment SDK (not served by any registry): the members the P630 driver and
// its listener call, acting as a plain in-process terminal. It connects to the address it is given, logs in, opens
// sessions, approves payments of a positive amount and refunds that name a payment it approved (up to its amount),
// and reports each step to the listener as the SDK's events.
namespace VerifoneSdk
{
    public enum PaymentDeviceState { notConnected, initializing, connected, processing }

    public enum TransactionManagerState { notLoggedIn, idle, reloginPerformed, requestingSecurityToken }

    public enum AuthorizationResult { Approved, CardChangeApproved, Declined }

    public enum ReceiptType { CustomerReceipt, MerchantReceipt }

    public struct PsdkDeviceInformation
    {
        public PaymentDeviceState State { get; set; }
        public string? Address { get; set; }
        public string? PaymentProtocol { get; set; }
        public string? LogicalDeviceId { get; set; }
        public string? ConnectionType { get; set; }
    }

    /// <summary>
    /// An amount with a number of decimal places: new Decimal(2, 1250) is 12.50.
    /// </summary>
    public class Decimal
    {
        public int Scale { get; }
        public int Value { get; }

        public Decimal(int value) : this(0, value) { }

        public Decimal(int scale, int value)
        {
            Scale = scale;
            Value = value;
        }

        public decimal ToDecimal() => Value / (decimal)Math.Pow(10, Scale);
    }

    public class AmountTotals
    {
        public Decimal? Total { get; set; }
        public Decimal? Tax { get; set; }
        public Decimal? Gratuity { get; set; }
        public Decimal? Fees { get; set; }
        public Decimal? Cashback { get; set; }
        public Decimal? Donation { get; set; }
    }

    public class Receipt
    {
        public string AsPlainText { get; set; } = "";
    }

    public class Signature
    {
        public byte[] Data { get; set; } = [];
    }

    public class Payment
    {
        public AmountTotals? RequestedAmounts { get; set; }
        public string? AppSpecificData { get; set; }
        public AuthorizationResult? AuthResult { get; set; }
        public string? AuthCode { get; set; }
        public string? AuthResponseText { get; set; }
        public Dictionary<ReceiptType, Receipt>? Receipts { get; set; }
        public Signature? Signature { get; set; }
        public string? Timestamp { get; set; }
        public string? RetrievalReferenceNumber { get; set; }
    }

    public class Transaction
    {
        public List<Payment> Payments { get; set; } = [];
    }

    public class LoginCredentials
    {
        public string? UserId { get; set; }
        public string? Password { get; set; }
        public string? ShiftNumber { get; set; }

        public static LoginCredentials Create() => new();
    }

    public class PaymentSdk : IDisposable
    {
        private CommerceListener2? _listener;

        public PsdkDeviceInformation? DeviceInformation { get; private set; }
        public TransactionManager TransactionManager { get; }

        public PaymentSdk()
        {
            TransactionManager = new TransactionManager(this);
        }

        internal CommerceListener2? Listener => _listener;

        public void InitializeFromValues(CommerceListener2 listener, Dictionary<string, string> values)
        {
            _listener = listener;
            values.TryGetValue("DEVICE_ADDRESS_KEY", out var address);
            values.TryGetValue("DEVICE_CONNECTION_TYPE_KEY", out var connectionType);
            DeviceInformation = new PsdkDeviceInformation
            {
                State = string.IsNullOrEmpty(address) ? PaymentDeviceState.notConnected : PaymentDeviceState.connected,
                Address = address,
                ConnectionType = connectionType,
                PaymentProtocol = "stand-in",
                LogicalDeviceId = "P630-" + address,
            };
            listener.HandleStatus(new Status { Type = "STATUS_INITIALIZED", Message = "Initialized" });
        }

        public void TearDown()
        {
            _listener?.HandleStatus(new Status { Type = "STATUS_TEARDOWN", Message = "Torn down" });
            DeviceInformation = null;
            TransactionManager.State = TransactionManagerState.notLoggedIn;
        }

        public void Dispose() => _listener = null;
    }

    public class TransactionManager
    {
        private readonly PaymentSdk _sdk;
        private readonly Dictionary<string, decimal> _approved = new();

        public TransactionManagerState State { get; internal set; } = TransactionManagerState.notLoggedIn;

        internal TransactionManager(PaymentSdk sdk) => _sdk = sdk;

        private bool Connected => _sdk.DeviceInformation?.State == PaymentDeviceState.connected;

        public void LoginWithCredentials(LoginCredentials credentials)
        {
            if (!Connected || string.IsNullOrEmpty(credentials.UserId)) return;
            State = TransactionManagerState.reloginPerformed;
            _sdk.Listener?.HandleTransactionEvent(new TransactionEvent { Type = "LOGIN_COMPLETED", Message = "Login completed" });
        }

        public void Logout()
        {
            State = TransactionManagerState.notLoggedIn;
            _sdk.Listener?.HandleTransactionEvent(new TransactionEvent { Type = "LOGOUT_COMPLETED", Message = "Logout completed" });
        }

        public void StartSession(Transaction transaction)
        {
            if (State != TransactionManagerState.reloginPerformed) return;
            State = TransactionManagerState.requestingSecurityToken;
            _sdk.Listener?.HandleTransactionEvent(new TransactionEvent { Type = "SESSION_STARTED", Message = "Session started" });
        }

        public void EndSession()
        {
            State = TransactionManagerState.reloginPerformed;
            _sdk.Listener?.HandleTransactionEvent(new TransactionEvent { Type = "SESSION_ENDED", Message = "Session ended" });
        }

        public void StartPayment(Payment payment)
        {
            decimal amount = payment.RequestedAmounts?.Total?.ToDecimal() ?? 0;
            bool approved = State == TransactionManagerState.requestingSecurityToken && amount > 0;
            Complete(payment, approved, amount);
            if (approved) _approved[payment.RetrievalReferenceNumber!] = amount;
        }

        public void ProcessRefund(Payment payment)
        {
            decimal amount = payment.RequestedAmounts?.Total?.ToDecimal() ?? 0;
            bool approved = State == TransactionManagerState.requestingSecurityToken && amount > 0
                && payment.AppSpecificData != null && _approved.TryGetValue(payment.AppSpecificData, out var paid) && amount <= paid;
            Complete(payment, approved, amount);
            if (approved) _approved[payment.AppSpecificData!] -= amount;
        }

        public void Abort()
        {
            if (State != TransactionManagerState.requestingSecurityToken) return;
            _sdk.Listener?.HandlePaymentCompletedEvent(new PaymentCompletedEvent { Type = "TRANSACTION_ENDED", Status = -11, Message = "Aborted" });
        }

        private void Complete(Payment payment, bool approved, decimal amount)
        {
            payment.AuthResult = approved ? AuthorizationResult.Approved : AuthorizationResult.Declined;
            payment.AuthResponseText = approved ? "APPROVED" : "DECLINED";
            payment.Timestamp = DateTime.UtcNow.ToString("O");
            if (approved)
            {
                payment.AuthCode = Random.Shared.Next(100000, 999999).ToString();
                payment.RetrievalReferenceNumber = Guid.NewGuid().ToString("N")[..12];
                // A purchase's reference comes back in AppSpecificData, which a refund then names.
                payment.AppSpecificData ??= payment.RetrievalReferenceNumber;
                string text = $"{payment.AuthResponseText}\n{amount:0.00} EUR\nAUTH {payment.AuthCode}\nREF {payment.RetrievalReferenceNumber}";
                payment.Receipts = new() { [ReceiptType.CustomerReceipt] = new Receipt { AsPlainText = text }, [ReceiptType.MerchantReceipt] = new Receipt { AsPlainText = text } };
            }
            _sdk.Listener?.HandlePaymentCompletedEvent(new PaymentCompletedEvent
            {
                Type = "TRANSACTION_PAYMENT_COMPLETED", Status = 0, Message = payment.AuthResponseText, Payment = payment,
            });
        }
    }
}
