/*
 * Drives a MyPOS terminal through the COM interface that MyPOSLib caches. Construction fetches the
 * interface and connects on the requested port. Purchase checks status, makes one blocking
 * purchase call and writes the receipt or error to the shared ITPAState, then always releases the
 * shared library in its finally block. Connection and status errors are reported through the state
 * rather than thrown, while the period, refund and mode operations all throw
 * NotImplementedException.
 */
using Serilog;
using System;
using System.Threading.Tasks;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.MyPos
{
    public class TPAMyPOS : BaseCOMTPA
    {
        /// <summary>
        /// Null when MyPOSLib could not create the interface; GetStatus checks this before Purchase
        /// uses it.
        /// </summary>
        private IMyPOS? _myPOS;

        // The bridge opens the serial port itself: the base is given no request, so it leaves the port closed.
        public TPAMyPOS(TPARequestBaseCOM request, ITPAState state) : base(null, TPAModelEnum.MYPOS)
        {
            _state = state;
            _printMode = 1;

            // Connecting during construction means a failed connection is already recorded in
            // _state before any operation is requested.
            Initialize(request.PortNumber);
        }

        void Initialize(int portNumber)
        {
            _myPOS = MyPOSLib.GetInterface();

            Connect(portNumber);
        }

        void Failure(string msg)
        {
            _state.Failure(msg);
            Console.WriteLine(msg);
        }

        public override async Task Purchase(int cents)
        {
            try
            {
                // A false status has already been reported to _state, so the payment is skipped
                // and only the finally block runs.
                if (GetStatus())
                {
                    _state.Processing("COMUNICAÇÃO");

                    var res = _myPOS.Purchase(cents, out string receipt, out string errorMessage);

                    if (res == false)
                    {
                        _state.Failure(errorMessage);
                        return;
                    }

                    // The single receipt string from the terminal is stored as both the customer
                    // and the merchant copy.
                    _state.SetCustomerReceipt(receipt).SetMerchantReceipt(receipt).Success("Transaction completed successfully");
                }
            }
            finally
            {
                // The purchase call itself is synchronous; awaiting a completed task does not
                // yield the thread.
                await Task.CompletedTask;
                MyPOSLib.Release();
            }
        }

        /// <summary>
        /// Because these overrides are async, the exception is stored in the returned task and
        /// surfaces when that task is awaited, not when the method is called.
        /// </summary>
        public async override Task ClosePeriod()
        {
            await Task.CompletedTask;
            throw new NotImplementedException("ClosePeriod not implemented");
        }

        public async override Task MaintenanceMode()
        {
            await Task.CompletedTask;
            throw new NotImplementedException("MaintenanceMode not implemented");
        }

        public async override Task OpenPeriod()
        {
            await Task.CompletedTask;
            throw new NotImplementedException("OpenPeriod not implemented");
        }

        public async override Task Refund(string reference, int returnAmountCents)
        {
            await Task.CompletedTask;
            throw new NotImplementedException("Refund not implemented");
        }

        public async override Task SupervisorMode()
        {
            await Task.CompletedTask;
            throw new NotImplementedException("SupervisorMode not implemented");
        }

        protected override string FormatMsg(string msg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// onlyActivate is ignored. A missing interface is reported through Failure, to both state
        /// and console, while a failed terminal query passes the terminal's own status text to the
        /// state only.
        /// </summary>
        protected override bool GetStatus(bool onlyActivate = false)
        {
            if (_myPOS == null)
            {
                Failure("myPOS not initialized");
                return false;
            }

            var res = _myPOS.GetStatus(out string status);
            if(res == false)
            {
                _state.Failure(status);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A false result, and a true result that still carries a non-empty error message, both
        /// count as failure. Every exception is caught and reported, so the constructor completes
        /// even when the terminal is unreachable.
        /// </summary>
        void Connect(int portNumber)
        {
            try
            {
                if (_myPOS == null)
                    throw new ArgumentNullException("myPOS not initialized");

                var res = _myPOS.Connect(portNumber, out string errorMessage);
                
                if(res == false)
                    throw new Exception(errorMessage);
                
                if (!string.IsNullOrWhiteSpace(errorMessage))
                    throw new Exception(errorMessage);
            }
            catch (Exception ex)
            {
                Failure(ex.Message + ": See log for details");
            }
        }

        /// <summary>
        /// Unlike the async overrides, these throw immediately at the call.
        /// </summary>
        protected override bool Idle()
        {
            throw new NotImplementedException("Idle not implemented");
        }

        protected override string ReadResponse(int READ_TIMEOUT)
        {
            throw new NotImplementedException("ReadResponse not implemented");
        }
    }
}
