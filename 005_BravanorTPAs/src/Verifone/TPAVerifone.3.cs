/*
 * Drives a payment terminal over a serial link, with every public operation following the same
 * cycle: check status, send a framed command, read and parse a fixed-width reply, and report
 * progress and outcome through _state. All operations except MaintenanceMode wait for an
 * acknowledgement before reading, and each read has its own timeout. Every public operation ends
 * in a finally block that sends the idle command and disconnects, even after an early return or an
 * exception. Replies carry the response code in characters 0-1 and the command code in characters
 * 2-5. Model-specific parsing and reply handling are left to subclasses through the abstract
 * members.
 */
using System;
using System.Threading;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone
{
    public abstract class TPAVerifone : BaseCOMTPA
    {
        /// <summary>
        /// Reads only the six-character header. A message shorter than six characters makes
        /// Substring throw ArgumentOutOfRangeException.
        /// </summary>
        protected BasicResponse ParseBasicResponse(string rawMessage)
        {
            BasicResponse response = new();
            string responseCode = rawMessage.Substring(0, 2);
            string commandCode = rawMessage.Substring(2, 4);

            response.CommandCode = commandCode;
            response.ResponseCode = responseCode;

            return response;
        }
        /// <summary>
        /// Fields are filled only for a GS12 reply with code "00" or "90"; any other reply comes
        /// back with every field unset. The layout is open status at offset 6 (1 char), POS id at
        /// 7-14 (8), period number at 15-17 (3) and period state at 18 (1), so a matching reply
        /// needs at least 19 characters.
        /// </summary>
        protected StatusResponse ParseStatusResponse(string rawMessage)
        {
            StatusResponse response = new();
            string responseCode = rawMessage.Substring(0, 2);
            string commandCode = rawMessage.Substring(2, 4);
            if (commandCode == "GS12")
            {
                if (responseCode == "00" || responseCode == "90")
                {
                    string openStatus = rawMessage.Substring(6, 1);
                    string posId = rawMessage.Substring(7, 8);
                    string periodNumber = rawMessage.Substring(15, 3);
                    string periodState = rawMessage.Substring(18, 1);

                    response.CommandCode = commandCode;
                    response.ResponseCode = responseCode;
                    response.OpenStatus = openStatus;
                    response.POSID = posId;
                    response.PeriodNumber = periodNumber;
                    response.PeriodState = periodState;
                }
            }
            return response;
        }
        /// <summary>
        /// An unrecognised code returns an empty string, so Purchase then shows only the bracketed
        /// code, for example " (99)".
        /// </summary>
        protected string GetPurchaseError(string responseCode)
        {
            switch (responseCode)
            {
                case "71": return "CANCELADO";
                case "72": return "ERRO DE COMUNICAÇÃO";
                case "75": return "RECUSADO PELA LORDERIO"; //Recusado pela autorizaçao LORDERIO
                case "76": return "TERMINAL NÃO CONFIGURADO";
                case "77": return "PERIODO INVALIDO";

                case "78": return "RECUSADO PELA LORDERIO";
                case "79": return "FECHO/ABERTURA NECESSARIO";
                case "80": return "TIMEOUT"; //Tempo esgotado
                case "82": return "WRONG COMMAND SIZE";
                case "83": return "VALOR INVÁLIDO";

                case "89": return "ERRO RECIBO"; //Erro imprimindo recibo
                case "90": return "ERRO RECIBO"; //Erro imprimindo recibo

                case "RE": return "RETIRE CARTAO";
                case "RO": return "RETIRE CARTAO";

                case "FF": return "COMMAND UNKNOWN";
                case "FM": return "USAR BANDA MAGNETICA";
                case "FA": return "UNKNOWN COMMAND VERSION";
                case "VV": return "FECHO SUPERVISOR NECESSARIO";
                case "XX": return "EXECUTION ERROR";
                case "SD": return "COMMAND NOT AVAILABLE";

                default: return "";
            }
        }
        protected TPAVerifone(TPARequestBaseCOM request, TPAModelEnum tpaModel) : base(request, tpaModel)
        {
        }
        /// <summary>
        /// The checksum covers the body plus the trailing DLE ETX, but not the leading DLE STX.
        /// Example: for body "A" (0x41), the LRC is 0x41 ^ 0x10 ^ 0x03 = 0x52, giving DLE STX 'A'
        /// DLE ETX 'R'.
        /// </summary>
        protected override string FormatMsg(string msg)
        {
            msg += "\u0010\u0003";
            ReadOnlySpan<char> ret = "\u0010\u0002".AsSpan();
            char checksum = (char)Lrc(msg);
            return string.Concat(ret, msg.AsSpan(), new ReadOnlySpan<char>(in checksum));
        }
        /// <summary>
        /// XORs the low byte of each char, so characters above 0xFF lose their high byte in the
        /// cast. An empty string yields 0.
        /// </summary>
        protected static byte Lrc(string s)
        {
            byte lrc = 0;
            foreach (char c in s)
            {
                lrc ^= (byte)c;
            }
            return lrc;
        }
        protected abstract PeriodResponse ParsePeriodResponse(string rawMessage);
        protected override abstract string ReadResponse(int READ_TIMEOUT);
        protected abstract PaymentResponse ParsePaymentResponse(string rawMessage);
        protected abstract void ValidatePeriodResponse(PeriodResponse periodResponse);
        protected abstract void ReadResponseMaintenanceMode();
        protected override bool GetStatus(bool onlyActivate = false)
        {
            bool ret = false;
            // The command is sent before the connection check, so a failed send shows up as
            // IsConnected or WaitACK returning false.
            SendMsg(VerifoneRequest.GetStatusCommand(_tpaModel));
            if (IsConnected() && WaitACK())
            {
                StatusResponse response = ParseStatusResponse(ReadResponse(15000));
                ret = response.ResponseCode == "00" && response.OpenStatus == "\u0001";
           }
            return ret;
        }
        protected override bool Idle()
        {
            bool ret = false;

            // Uses a 5-second read; whether the idle reply counts as success is decided by the
            // subclass's ReadIdleResponse.
            SendMsg(VerifoneRequest.GetIdleCommand(_tpaModel));
            if (IsConnected() && WaitACK())
            {
                BasicResponse response = this.ParseBasicResponse(this.ReadResponse(5000));
                ret = this.ReadIdleResponse(response);
            }
            else
                ret = false;

            return ret;
        }

        public override void ClosePeriod()
        {
            try
            {
                // Returning early here still runs the finally block, so the terminal is idled and
                // disconnected even when status fails.
                if (!GetStatus(true))
                {
                    return;
                }
                _state.Processing("FECHO PERIODO");
                SendMsg(VerifoneRequest.GetClosePeriodCommand(_tpaModel));
                if (IsConnected() && WaitACK())
                {
                    _state.Processing("AGUARDE");
                    // Closing a period allows up to 60 seconds for the reply before the subclass
                    // validates it.
                    PeriodResponse periodResponse = this.ParsePeriodResponse(ReadResponse(60000));
                    ValidatePeriodResponse(periodResponse);
                }
                else
                    _state.Failure("ERRO DE COMUNICAÇÃO");
            }
            finally
            {
                Idle();
                Disconnect();
            }
        }
        public override void MaintenanceMode()
        {
            try
            {
                if (!GetStatus(true))
                {
                    return;
                }
                _state.Processing("COMUNICAÇÃO");
                // No acknowledgement is awaited and IsConnected is not checked; the whole reply
                // exchange is delegated to ReadResponseMaintenanceMode.
                SendMsg(VerifoneRequest.GetMaintenanceModeCommand(_tpaModel));
                _state.Processing("MANUTENÇÃO");

                this.ReadResponseMaintenanceMode();
            }
            finally
            {
                Idle();
                Disconnect();
            }
        }
        public override void OpenPeriod()
        {
            try
            {
                if (!GetStatus(true))
                {
                    return;
                }
                _state.Processing("COMUNICAÇÃO");
                // Unlike the other commands, this one is built without the terminal model.
                SendMsg(VerifoneRequest.GetOpenPeriodCommand());
                if (IsConnected() && WaitACK())
                {
                    PeriodResponse periodResponse = this.ParsePeriodResponse(ReadResponse(60000));
                    this.ReadResponseOpenPeriod(periodResponse);
                }
                else
                    _state.Failure("ERRO DE COMUNICAÇÃO");
                Thread.Sleep(1000); //Wait to display success msg
            }
            finally
            {
                Idle();
                Disconnect();
            }
        }
        public override void Purchase(int cents)
        {
            try
            {
                bool transactionSuccessful = false;
                // For purchases and refunds, an inactive terminal stops the operation before
                // anything is sent.
                if (!GetStatus(false))
                {
                    return;
                }
                _state.Processing("COMUNICAÇÃO");
                SendMsg(VerifoneRequest.GetPurchaseCommand(cents, _tpaModel));
                if (IsConnected() && WaitACK())
                {
                    _state.Processing("PAGAMENTO");
                    // The 300000 ms (five-minute) timeout leaves time for the cardholder to
                    // interact with the terminal.
                    PaymentResponse response = this.ParsePaymentResponse(this.ReadResponse(300000));
                    // Success requires both the purchase command echo "GS06" and response code
                    // "00"; any other pair is treated as a failure.
                    transactionSuccessful = response.CommandCode == "GS06" && response.ResponseCode == "00";
                    if (transactionSuccessful)
                    {
                        // The same printer text is used for both the customer and the merchant
                        // receipt.
                        _state.SetCustomerReceipt(response.PrinterText);
                        _state.SetMerchantReceipt(response.PrinterText);
                        _state.Success("SUCESSO");
                        // Any receipt format other than "0" adds a second success message asking
                        // for a signature check.
                        if (response.ReceiptFormat != "0")
                        {
                            _state.Success("Verifique a Assinatura");
                        }
                    }
                    else
                    {
                        // Example: response code "80" produces "TIMEOUT (80)".
                        _state.Failure(GetPurchaseError(response.ResponseCode) + " (" + response.ResponseCode + ")");
                    }
                
                }
                else
                    _state.Failure("ERRO DE COMUNICAÇÃO");
                // The summary message is set after the detailed one in every path, including a
                // communication failure, which ends with "COMPRA NÃO EFETUADA".
                if (transactionSuccessful)
                    _state.Success("COMPRA EFETUADA");
                else
                    _state.Failure("COMPRA NÃO EFETUADA");
                Thread.Sleep(1000); //Wait to display success msg
            }
            finally
            {
                Idle();
                Disconnect();
            }
        }
        public override void Refund(string reference, int returnAmountCents)
        {
            try
            {
                if (!GetStatus(false))
                {
                    return;
                }
                _state.Processing("COMUNICAÇÃO");

                SendMsg(VerifoneRequest.GetRefundCommand(returnAmountCents, reference, this._tpaModel));
                if (IsConnected() && WaitACK())
                {
                    _state.Processing("DEVOLUÇÃO");
                    // Parsing and outcome reporting are delegated to the subclass; no summary
                    // message is set here.
                    RefundResponse response = this.ParseRefundResponse(this.ReadResponse(300000));
                    this.ReadResponseRefund(response);
                }
                else
                    _state.Failure("ERRO DE COMUNICAÇÃO");
            }
            finally
            {
                Idle();
                Disconnect();
            }
        }
        public override void SupervisorMode()
        {
            try
            {
                if (!GetStatus(false))
                {
                    return;
                }
                _state.Processing("COMUNICAÇÃO");
                SendMsg(VerifoneRequest.GetSupervisorModeCommand());
                if (IsConnected() && WaitACK())
                {
                    ReadResponseSupervisorMode();
                }
                else
                    _state.Failure("SUPERVISOR MODE ERROR");
            }
            finally
            {
                Idle();
                Disconnect();
            }
        }

        protected abstract void ReadResponseOpenPeriod(PeriodResponse response);
        protected abstract RefundResponse ParseRefundResponse(string rawMessage);
        protected abstract void ReadResponseRefund(RefundResponse response);
        protected abstract void ReadResponseSupervisorMode();

        protected abstract bool ReadIdleResponse(BasicResponse response);
    }
}
