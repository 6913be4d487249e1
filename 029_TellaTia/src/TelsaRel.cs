/*
 * Wraps the lorderio payment library behind IZSmPOS. Initialize must run first: it stores the
 * config and a test or live PaymentProvider in static fields and registers one pinpad device with
 * that provider. Payment, Refund and Reconciliation then validate their inputs, build a
 * PaymentInfo with a fresh 32-character transaction id from Utils.RNGGetKey, and hand it to
 * MPOSDialog.Run, whose response becomes the result. Validation failures and caught exceptions
 * become error responses, and each call ends by appending a timestamped line to the daily log.
 */
using Microsoft.CSharp.RuntimeBinder;
using lorderio.mpos.framework.payments;
using lorderio.mpos.framework.payments.data;
using lorderio.mpos.framework.services.@base;
using lorderio.mpos.framework.services.communication.ped.model;
using lorderio.pedsdkandroidlib.sdk;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TellaTia
{
    /// <summary>
    /// Contract Program drives through TelsaRel; each member returns an OperationResponse.
    /// </summary>
    public interface IZSmPOS
    {
        /**
         * Init The Pinpad Service
         */
        OperationResponse Initialize(ConfigInfo configuration);

        OperationResponse Payment(double amount, string description);


        OperationResponse Reconciliation(string IBAN);


        OperationResponse Refund(double amount, string description, string originalTx, string originalTxDate, string recipientId);
    }




    public class TelsaRel : IZSmPOS
    {
        /// <summary>
        /// Static, so the provider and config set by Initialize are shared by every TelsaRel instance
        /// and by the dialog code.
        /// </summary>
        public static PaymentProvider provider;
        public static ConfigInfo config;

        public TelsaRel()
        {
            // WinForms requires these settings before the first window of the process is created,
            // so they run here, ahead of any MPOSDialog.Run call.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

        }

        public OperationResponse Initialize(ConfigInfo configuration)
        {
            OperationResponse op = new OperationResponse();
            /*
             * Get Config
             */
            config = configuration;

            /*
             * Init Payment Provider
             */
            if (config.demoMode)
            {
                provider = MPos.createProviderTest();
            }
            else
            {
                provider = MPos.createProviderLive();
            }

            /*
             * Create Credentials
             */
            PaymentCredentials credentials = PaymentCredentials.create(
                config.credentials.MerchantId, 
                config.credentials.TerminalId, 
                config.credentials.MerchantAuthId, 
                config.credentials.MerchantAuthKey);

            provider.setCredentials(credentials);


            /**
             * Adding Device
             */
            List<Device> pedList = new List<Device>();
            // Only connection types 0 and 1 are handled. For any other value the error is recorded
            // but execution continues, so setPedList still receives an empty list. The returned
            // response then has StatusCode 0, which makes Program print "Operation failed."
            if (config.device.ConnectionType == 0)
            {
                pedList.Add(Device.createWifi(
                    config.device.DeviceName, 
                    config.device.Id, 
                    config.device.Brand, 
                    config.device.Alias, 
                    config.device.Address, 
                    config.device.Port));

                log("Created WIFI device for " + config.device.DeviceName);
            }
            else if (config.device.ConnectionType == 1)
            {
                // Bluetooth takes only the name and Id; Brand, Alias, Address and Port are not
                // used on this path.
                pedList.Add(Device.createBluetooth(
                    config.device.DeviceName, 
                    config.device.Id,
                    true));

                log("Created Bluetooth device for " + config.device.DeviceName);
            }
            else
            {
                op.SetError("Unknown ConnectionType");
            }


            /**
             * Set Pinpad
             */
            provider.setPedList(pedList);

            // Log and return
            log("INITIALIZE: " + op);
            return op;
        }





        public OperationResponse Payment(double amount, string description)
        {
            OperationResponse op = new OperationResponse();

            try
            {
                // A zero or negative amount skips the dialog; for example, -5 yields "Invalid
                // Amount: -5".
                if (amount <= 0)
                {
                    op.SetError("Invalid Amount: " + amount);
                }


                if (op.IsSuccess())
                {
                        // The dialog's response replaces op entirely, so its status and message
                        // are what Main prints and serialises.
                        op = MPOSDialog.Run(
                            PaymentInfo.buildCardPurchaseInfo(
                                Utils.RNGGetKey((uint)32), 
                                amount, 
                                description)
                            );
                }
               

            } catch (Exception e)
            {
                // An exception from building the request or from the dialog becomes StatusCode 0
                // carrying the exception message.
                op.SetError(e.Message);
            }


            log("PAYMENT: amount=" + amount + ", description=" + description + ", result=" + op);
            return op;
        }







        public OperationResponse Reconciliation(string IBAN)
        {

            OperationResponse op = new OperationResponse();

            try
            {
                String txId = Utils.RNGGetKey(32);
                PaymentInfo info = null;

                // A null or empty IBAN attaches no merchant account; Program always passes "", so
                // it takes this branch.
                if (string.IsNullOrEmpty(IBAN))
                {
                    info = PaymentInfo.buildReconciliationInfo(txId, MerchantAccount.buildNone());
                }
                else
                {
                    info = PaymentInfo.buildReconciliationInfo(txId, MerchantAccount.buildIBAN(IBAN));
                }


                op = MPOSDialog.Run(info);

            }
            catch (Exception e)
            {
                op.SetError(e.Message);
            }


            log("RECONCILIATION: iban=" + IBAN + ", " + op);
            return op;
        }

        public OperationResponse Refund(double amount, string description, string originalTx, string originalTxDate, string recipientId)
        {
            OperationResponse op = new OperationResponse();

            try
            {
                // Each failing check overwrites the message, so only the last failure is reported.
                // For example, a zero amount with an empty recipientId yields "Missing
                // recipientId".
                if (amount <= 0)
                {
                    op.SetError("Invalid Amount: " + amount);
                }

                if (String.IsNullOrEmpty(originalTx))
                {
                    op.SetError("Missing originalTx");
                }

                if (String.IsNullOrEmpty(recipientId))
                {
                    op.SetError("Missing recipientId");
                }



                if (op.IsSuccess())
                {

                    String txId = Utils.RNGGetKey(32);
                    // The date is parsed with the current culture, and only after the checks pass.
                    // An unparsable date throws here and is returned as an error response by the
                    // catch below.
                    DateTime originalTraceDate = DateTime.Parse(originalTxDate);
                    // The originals this program makes are card purchases (authorisation with
                    // capture).
                    PaymentType OriginalPaymentType = PaymentType.Authorisation;

                    op = MPOSDialog.Run(PaymentInfo.buildCardRefundInfo(
                        txId, 
                        amount, 
                        description, 
                        originalTx, 
                        originalTraceDate, 
                        recipientId, 
                        OriginalPaymentType));
                }

            }
            catch (Exception e)
            {
                op.SetError(e.Message);
            }

            log("REFUND OPERATION: amount=" + 
                amount + ", " +
                "description=" + description + ", " +
                        "originalTx=" + originalTx + ", " +
                        "recipientId=" + recipientId + ", " +
                        "result=" + op);

            return op;
        }

        /// <summary>
        /// Writes each operation's log line, prefixed with the local time in the current culture's
        /// default format.
        /// </summary>
        public static void log(string msg)
        {
            Utils.appendLog("["+DateTime.Now.ToString()+"] " + msg);
        }
    }



}
