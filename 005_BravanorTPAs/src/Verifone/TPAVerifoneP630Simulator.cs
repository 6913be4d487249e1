/*
 * Stands in for the P630 by calling an HTTP simulator. A purchase or refund is POSTed, then its
 * status is polled every 400 ms for up to 300 s. The final result, the receipts and the
 * intermediate screen messages are pushed into _state. Connect and Cancel each make a single
 * request and turn any error into false.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone
{
    /// <summary>
    /// Variante da TPAVerifoneP630 que delega as transações na aplicação
    /// de simulação VerifoneP630_SimEmu, acedida por HTTP.
    ///
    /// Mantém o mesmo contrato de TPAState (Processing/Success/Failure)
    /// usado pela TPAVerifoneP630 real.
    /// </summary>
    public class TPAVerifoneP630Simulator : BaseAPITPA
    {
        /// <summary>
        /// Static, so all instances share one client. Its 15 s timeout applies to each request, not
        /// to a whole transaction.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        private readonly string _base;
        private const int POLL_INTERVAL_MS = 400;

        public TPAVerifoneP630Simulator(TPARequestVerifoneP630 request, ITPAState state, string simulatorUrl)
            : base(TPAModelEnum.VERIFONE_P630)
        {
            _state = state;
            // Trailing slashes are stripped because every path begins with "/", so a base ending
            // in "/" plus "/sim/details" still joins with a single slash. A null URL becomes an
            // empty string.
            _base = (simulatorUrl ?? string.Empty).TrimEnd('/');
            _logger.Information("## TPAVerifoneP630Simulator a usar {Url}", _base);
        }

        #region API

        public override async Task Purchase(int cents)
        {
            await RunTransaction("/sim/purchase", cents, null, false);
        }

        public override async Task Refund(string reference, int returnAmountCents)
        {
            await RunTransaction("/sim/refund", returnAmountCents, reference, true);
        }

        private async Task RunTransaction(string endpoint, int cents, string reference, bool isRefund)
        {
            SimStart start;
            // Failing to reach the simulator, including a timeout or an unreadable reply, ends as
            // a Failure carrying the exception text.
            try
            {
                // For purchases, reference is null and is still serialized, as a null JSON
                // property.
                start = await PostJson<SimStart>(endpoint, new { amountCents = cents, reference });
            }
            catch (Exception ex)
            {
                _state.Failure("Falha ao contactar o simulador P630: " + ex.Message);
                return;
            }

            // A reply without an Id fails with the simulator's Error text or a default text; only
            // a started transaction goes on to polling.
            if (start == null || string.IsNullOrEmpty(start.Id))
            {
                _state.Failure(start?.Error ?? "Falha ao iniciar a transação no simulador P630");
                return;
            }

            await PollUntilDone(start.Id, isRefund);
        }

        private async Task PollUntilDone(string id, bool isRefund)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(300_000);
            string lastMessage = null;

            while (DateTime.UtcNow < deadline)
            {
                // Each pass waits 400 ms before asking, so the 300 s deadline allows roughly 750
                // polls. Failed requests, non-success statuses and empty replies are skipped and
                // retried until the deadline.
                await Task.Delay(POLL_INTERVAL_MS);

                SimStatus status;
                try
                {
                    status = await GetJson<SimStatus>("/sim/status/" + id);
                }
                catch
                {
                    continue;
                }

                if (status == null)
                {
                    continue;
                }

                if (status.Finished)
                {
                    // Both the Success flag and an AuthResult of AUTHORIZED or REFUNDED are
                    // needed; for example, Success true with any other AuthResult goes to Failure.
                    bool success = status.AuthResult == "AUTHORIZED" || status.AuthResult == "REFUNDED";
                    if (status.Success && success)
                    {
                        // Each receipt is stored only when it is non-empty, and before the final
                        // state is set.
                        if (!string.IsNullOrEmpty(status.CustomerReceipt))
                        {
                            _state.SetCustomerReceipt(status.CustomerReceipt);
                        }

                        if (!string.IsNullOrEmpty(status.MerchantReceipt))
                        {
                            _state.SetMerchantReceipt(status.MerchantReceipt);
                        }

                        if (isRefund)
                        {
                            // A refund's content is the bare reference number. A purchase gets a
                            // JSON object such as {"reference":"123","threeDSecurity":null}, with
                            // an empty reference when none came back.
                            _state.SetContent(status.ReferenceNumber).Success(status.AuthResponseText ?? "Devolução aprovada");
                        }
                        else
                        {
                            var content = JsonConvert.SerializeObject(new { reference = status.ReferenceNumber ?? string.Empty, threeDSecurity = (string)null });
                            _state.SetContent(content).Success(status.AuthResponseText ?? "Aprovado");
                        }
                    }
                    else
                    {
                        // The message falls back from the authorization text to the screen
                        // message, then to a fixed text.
                        _state.Failure(status.AuthResponseText ?? status.ScreenMessage ?? "Transação não concluída");
                    }
                    return;
                }

                // reportar mensagens intermédias para o UI
                if (!string.IsNullOrWhiteSpace(status.ScreenMessage) && status.ScreenMessage != lastMessage)
                {
                    // Processing is raised only when the screen text changes, so a message
                    // repeated across polls reaches the UI once.
                    lastMessage = status.ScreenMessage;
                    _state.Processing(status.ScreenMessage);
                }
            }

            // Reached only when no finished status arrived within the 300 s.
            _state.Failure("Timeout à espera do simulador P630");
        }

        public override async Task<bool> Connect()
        {
            try
            {
                var details = await GetJson<SimDetails>("/sim/details");
                // Any state other than NOT_CONNECTED counts as connected. A non-success response
                // yields null and therefore false.
                return details != null && details.State != "NOT_CONNECTED";
            }
            catch
            {
                return false;
            }
        }

        public override async Task<bool> Cancel()
        {
            try
            {
                var res = await PostJson<SimCancel>("/sim/cancel", new { });
                // True only when the simulator answers with Ok set.
                return res != null && res.Ok;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region HTTP helpers

        private async Task<T> PostJson<T>(string path, object body)
        {
            string json = JsonConvert.SerializeObject(body);
            using var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
            // Unlike GetJson, this does not check the response status: the body is deserialized
            // whatever the status, so RunTransaction can read an Error field from a rejected
            // start.
            var resp = await _http.PostAsync(_base + path, content);
            string text = await resp.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(text);
        }

        private async Task<T> GetJson<T>(string path)
        {
            var resp = await _http.GetAsync(_base + path);
            // A non-success status returns null, which PollUntilDone skips and Connect treats as
            // not connected.
            if (!resp.IsSuccessStatusCode) return default;
            string text = await resp.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<T>(text);
        }

        private class SimStart
        {
            public string Id { get; set; }
            public string Error { get; set; }
        }

        /// <summary>
        /// Holds a /sim/status reply. Newtonsoft matches JSON property names to these properties
        /// case-insensitively, so camelCase fields bind.
        /// </summary>
        private class SimStatus
        {
            public string Id { get; set; }
            public string State { get; set; }
            public string ScreenMessage { get; set; }
            public string NotificationType { get; set; }
            public bool Finished { get; set; }
            public bool Success { get; set; }
            public string AuthResult { get; set; }
            public string AuthCode { get; set; }
            public string ReferenceNumber { get; set; }
            public string MaskedPan { get; set; }
            public string Timestamp { get; set; }
            public string AuthResponseText { get; set; }
            public string CustomerReceipt { get; set; }
            public string MerchantReceipt { get; set; }
        }

        private class SimCancel
        {
            public bool Ok { get; set; }
        }

        private class SimDetails
        {
            public string State { get; set; }
        }

        #endregion
    }
}
