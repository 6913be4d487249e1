/*
 * Drives a card terminal for the BaseAPITPA operations Purchase, Refund and ClosePeriod, and
 * reports progress through the shared ITPAState using localized texts. Each operation checks that
 * a terminal id is configured, starts the request through PaymentSenseService, and then polls for
 * its status up to 30 times at 2-second intervals. Final results, and some notifications, end the
 * polling: the receipts are copied into the state and the content is cleared. Service errors are
 * logged and rethrown as exceptions prefixed with the localized ERROR text. A run of 30 polls
 * without an outcome ends as UNSUCCESSFUL, or, for the close, leaves the processing text in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bravanor.Commons;

using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.PaymentSense
{
    public class TPAPaymentSense : BaseAPITPA
    {
        private PaymentSenseService _service;
        private String _terminalId;
        private TPALanguagePack _languagePack;

        public TPAPaymentSense(TPARequestPaymentSense request, ITPAState state) : base(TPAModelEnum.PAYMENTSENSE)
        {
            // _state and _logger are inherited; the service receives whatever _logger holds once
            // the base constructor has run.
            this._state = state;
            _service = new PaymentSenseService(request, _logger);
            this._terminalId = request.TerminalId;
            this._languagePack = ZSLocalization.GetLanguage<TPALanguagePack>(request.LanguageCode, "");
        }

        /// <summary>
        /// Maps the terminal's final result onto state. Only "SUCCESSFUL" counts as success, and
        /// "TIMED_OUT" shows the OUT_OF_SERVICE text. It returns true for every known result, so
        /// polling stops. An unknown or intermediate value returns false and leaves the state
        /// unchanged, so polling goes on.
        /// </summary>
        private bool ValidateTransactionResult(string transactionResult)
        {
            switch (transactionResult)
            {
                case "SUCCESSFUL":
                    _state.Success(_languagePack.SUCCESS);
                    return true;
                case "DECLINED":
                    _state.Failure(_languagePack.DECLINED);
                    return true;
                case "VOID":
                    _state.Failure(_languagePack.VOID);
                    return true;
                case "UNSUCCESSFUL":
                    _state.Failure(_languagePack.UNSUCCESSFUL);
                    return true;
                case "CANCELLED":
                    _state.Failure(_languagePack.CANCELLED);
                    return true;
                case "TIMED_OUT":
                    _state.Failure(_languagePack.OUT_OF_SERVICE);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Progress notifications update the Processing text and return false, so polling
        /// continues. "TRANSACTION_FINISHED" and "SIGNATURE_VERIFICATION" set Success and return
        /// true, which makes the caller stop and copy the receipts. Any unlisted value returns
        /// false and changes nothing.
        /// </summary>
        private bool ValidateLastNotification(string lastNotification)
        {
            switch (lastNotification)
            {
                case "REPLACE_PAPER":
                    _state.Processing(_languagePack.REPLACE_PAPER);
                    break;
                case "TRANSACTION_STARTED":
                    _state.Processing(_languagePack.TRANSACTION_STARTED);
                    break;
                case "PRESENT_CARD":
                    _state.Processing(_languagePack.PRESENT_CARD);
                    break;
                case "PLEASE_WAIT":
                    _state.Processing(_languagePack.PLEASE_WAIT);
                    break;
                case "PIN_ENTRY":
                    _state.Processing(_languagePack.PIN_ENTRY);
                    break;
                case "CONNECTING":
                    _state.Processing(_languagePack.CONNECTING);
                    break;
                case "CONNECTION_MADE":
                    _state.Processing(_languagePack.CONNECTION_MADE);
                    break;
                case "APPROVED":
                    _state.Processing(_languagePack.APPROVED);
                    break;
                case "TRANSACTION_FINISHED":
                    _state.Success(_languagePack.TRANSACTION_FINISHED);
                    return true;
                case "SIGNATURE_VERIFICATION":
                    _state.Success(_languagePack.SIGNATURE_NEEDED);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares with the exact string "CANCELLED"; a null transaction or result counts as not
        /// cancelled.
        /// </summary>
        private bool IsTransactionCancelled(FullTransactionResponse transaction) =>
            transaction != null && transaction.TransactionResult != null && transaction.TransactionResult == "CANCELLED";

        #region TPA availability

        /// <summary>
        /// With a terminal id configured, it returns true at once. Without one, it asks the service
        /// for terminals: an empty or absent list throws NO_TPA_AVAILABLE, and otherwise it sets
        /// Failure with PLEASE_SELECT_TPA and returns false, so the caller exits before sending
        /// anything.
        /// </summary>
        private bool ValidateTerminalId()
        {
            if (string.IsNullOrWhiteSpace(_terminalId))
            {
                _state.Processing(_languagePack.TERMINAL_LIST);

                TerminalList terminalList = _service.GetTerminalList(allTerminals: false).Result;
                // The null check runs first, so a missing list throws the localized message
                // instead of a NullReferenceException on Count.
                if (terminalList == null || terminalList.Terminals.Count == 0)
                    throw new Exception(_languagePack.NO_TPA_AVAILABLE);
                _state.Failure(_languagePack.PLEASE_SELECT_TPA);
                return false;
            }
            return true;
        }

        #endregion
        /// <summary>
        /// Joins receipt lines with '\n'. A line whose Format contains "BOLD" is wrapped in
        /// #SETBOLD/#UNSETBOLD markers, each on its own line. A LINE_SEPARATOR_DOUBLE line becomes
        /// 40 copies of the first character of its Value. For example, {Value "TOTAL", Format
        /// ["BOLD"]} followed by a separator with Value "=" gives "#SETBOLD\nTOTAL\n#UNSETBOLD\n"
        /// plus 40 '='. Format must be non-null, and a separator's Value must be non-empty.
        /// </summary>
        private string GetPrintText(List<ReceiptLine> report)
        {
            StringBuilder sb = new StringBuilder();
            foreach (ReceiptLine line in report)
            {
                if (sb.Length > 0)
                    sb.Append('\n');

                if (line.Format.Contains("BOLD"))
                    sb.Append("#SETBOLD").Append('\n');

                if (line.Type == "LINE_SEPARATOR_DOUBLE")
                    sb.Append(new String(line.Value[0], 40));
                else
                    sb.Append(line.Value);

                if (line.Format.Contains("BOLD"))
                    sb.Append('\n').Append("#UNSETBOLD");
            }
            return sb.ToString();
        }

        /// <summary>
        /// This method always throws, so a call to it ends the caller's operation; the code after
        /// each call relies on that.
        /// </summary>
        private void GenerateErrorAndQuit(string errorTitle, string msgError)
        {
            // Logging
            _logger.Error(errorTitle + " " + msgError);
            throw new Exception(_languagePack.ERROR + " : " + msgError);
        }

        /// <summary>
        /// Shows CANCELLED on the state and logs it. The outcome of the terminal-side DELETE is
        /// only logged and is never raised to the caller.
        /// </summary>
        private void CancelTransaction(string requestId)
        {
            //Cancel transaction
            _state.Failure(_languagePack.CANCELLED);
            _logger.Information("==TRANSACTION_CANCELED_BY_POS==");

            if (string.IsNullOrEmpty(requestId))
            {
                string msgError;
                if (_service.CancelTransaction(_terminalId, requestId, out msgError))
                    _logger.Information("==CANCELATION_SENT_TO_TERMINAL==SUCCESS");
                else
                    _logger.Information("==ERROR_SENDING_CANCELATION_TO_TERMINAL== " + msgError);
            }
        }

        /// <summary>
        /// Flow: validate the terminal, post the sale, and then poll the transaction until a final
        /// result or a finishing notification arrives.
        /// </summary>
        public override async Task Purchase(Int32 cents)
        {
            if (!ValidateTerminalId())
                return;

            _state.Processing(_languagePack.PAYMENT);

            string requestId, msgError;

            //Sale transaction
            requestId = _service.Sale(_terminalId, cents, out msgError);

            // This fails only when there is no request id and also an error text. A blank id with
            // an empty error goes on into polling with that blank id.
            if (string.IsNullOrWhiteSpace(requestId) && !string.IsNullOrWhiteSpace(msgError))
            {
                GenerateErrorAndQuit("==ERROR_ONPURCHASE==", msgError);
            }

            bool cancelled = false;
            //Check transaction status
            for (int c = 0; !cancelled && c < 30; c++)
            {
                // GetTransactionDetail throws on an HTTP failure, so a failed poll ends the
                // purchase with an exception instead of being retried.
                var transaction = _service.GetTransactionDetail(_terminalId, requestId, out msgError);

                cancelled = IsTransactionCancelled(transaction);

                if (!String.IsNullOrEmpty(msgError)) 
                    GenerateErrorAndQuit("==ERROR_ONPURCHASE==", msgError);

                if (transaction != null)
                {
                    // While polling, the state content shows the terminal's transaction id; both
                    // finishing branches clear it again.
                    _state.SetContent(transaction.TransactionId);

                    // The final result is checked before notifications, so a finished transaction
                    // is handled even if its notifications still show progress.
                    if (transaction.TransactionResult != null && ValidateTransactionResult(transaction.TransactionResult))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT))
                              .SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER))
                              .ClearContent();
                        return;
                    }
                    // Only element 0 of Notifications is examined. Both branches also require
                    // ReceiptLines and its lists to be present, since GetPrintText reads them.
                    if (transaction.Notifications != null && transaction.Notifications.Count() > 0 && 
                        ValidateLastNotification(transaction.Notifications[0]))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT))
                              .SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER))
                              .ClearContent();
                        return;
                    }
                }

                // Blocks the thread for 2 seconds. With 30 rounds, the wait is about 60 seconds
                // plus the request time.
                Thread.Sleep(2000);
            }

            // Reached after 30 polls without an outcome, or once the cancelled flag has stopped
            // the loop.
            if (cancelled)
                CancelTransaction(requestId);
            else
                _state.Failure(_languagePack.UNSUCCESSFUL);

            // The only await in the method. The rest runs synchronously on the calling thread and
            // uses .Result and Thread.Sleep.
            await Task.CompletedTask;
        }

        /// <summary>
        /// The same polling scheme as Purchase, but for a refund of returnAmountCents. The
        /// reference argument is not sent, and the content is not set to the transaction id while
        /// polling.
        /// </summary>
        public override async Task Refund(string reference, int returnAmountCents)
        {
            if (!ValidateTerminalId())
                return;

            _state.Processing(_languagePack.REFUND);

            string requestId, msgError;

            //Refund transaction
            requestId = _service.Refund(_terminalId, returnAmountCents, out msgError);

            // The same start check as in Purchase: only a blank request id together with an error
            // text aborts.
            if (string.IsNullOrWhiteSpace(requestId) && !string.IsNullOrWhiteSpace(msgError))
            {
                GenerateErrorAndQuit("==ERROR_ONREFUND==", msgError);
            }

            bool cancelled = false;
            //Check transaction status
            for (int c = 0; !cancelled && c < 30; c++)
            {
                var transaction = _service.GetTransactionDetail(_terminalId, requestId, out msgError);

                cancelled = IsTransactionCancelled(transaction);
                if (!String.IsNullOrEmpty(msgError))
                    GenerateErrorAndQuit("==ERROR_ONREFUND==", msgError);

                if (transaction != null)
                {
                    if (transaction.TransactionResult != null && ValidateTransactionResult(transaction.TransactionResult))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT))
                              .SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER))
                              .ClearContent();
                        return;
                    }
                    if (transaction.Notifications != null && transaction.Notifications.Count() > 0 && 
                        ValidateLastNotification(transaction.Notifications[0]))
                    {
                        _state.SetMerchantReceipt(GetPrintText(transaction.ReceiptLines.MERCHANT))
                              .SetCustomerReceipt(GetPrintText(transaction.ReceiptLines.CUSTOMER))
                              .ClearContent();
                        return;
                    }
                }

                Thread.Sleep(2000);
            }

            // The same fallback as in Purchase once the loop has ended.
            if (cancelled)
                CancelTransaction(string.Empty);
            else
                _state.Failure(_languagePack.UNSUCCESSFUL);

            await Task.CompletedTask;
        }

        /// <summary>
        /// Starts the end-of-day report and polls it. When the first notification is
        /// "REPORT_FINISHED", the printed report lines become the state content with Success. If
        /// that never comes within 30 polls, the state keeps the DAY_END processing text.
        /// </summary>
        public override async Task ClosePeriod()
        {
            if (!ValidateTerminalId())
                return;

            _state.Processing(_languagePack.DAY_END);

            string requestId, msgError;

            //End of day report
            requestId = _service.EndOfDay(_terminalId, out msgError);

            if (string.IsNullOrWhiteSpace(requestId) && !string.IsNullOrWhiteSpace(msgError))
            {
                GenerateErrorAndQuit("==ERROR_ONCLOSEPERIOD==", msgError);
            }

            bool finished = false;
            //Check report status
            for (int c = 0; !finished && c < 30; c++)
            {
                var report = _service.GetReportDetail(_terminalId, requestId, out msgError);
                if (!String.IsNullOrEmpty(msgError)) 
                    GenerateErrorAndQuit("==ERROR_ONCLOSEPERIOD==", msgError);

                // Any() needs Notifications to be non-null; Report is checked for null, but its
                // list is not.
                if (report != null && report.Notifications.Any() && report.Notifications[0] == "REPORT_FINISHED")
                {
                     _state.SetContent(GetPrintText(report.ReportLines))
                           .Success(_languagePack.DAY_END);
                    return;
                }

                Thread.Sleep(2000);
            }

            await Task.CompletedTask;
        }

    }

}
