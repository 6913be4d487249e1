/*
 * Turns the cash device's wire codes into operator text and into a DeviceCondition. Three
 * ordinal-keyed tables hold the English reference text for result codes, FCC states and device
 * states, and the private lookups answer "Unknown" for a null or unlisted code. Each GetTranslated
 * method builds a resource key from a prefix and the code, swapping the code for "unknown" when it
 * is unlisted, and falls back to the English text when the resource has no such entry. The
 * condition methods name specific codes and otherwise split unlisted codes (Attention) from listed
 * ones (Busy).
 */
using System;
using System.Collections.Generic;
using PrideVia.Properties;

namespace PrideVia.Solneren
{
    /// <summary>
    /// The tables are private and never written after initialization, so every method here is a
    /// plain lookup.
    /// </summary>
    public static class SolnerenStatusCodes
    {
        // English reference text, same strings as the wire docs.
        private static readonly Dictionary<string, string> resultStatus = new(StringComparer.Ordinal)
        {
            { "0", "Success" }, { "1", "Cancel" }, { "2", "Reset" },
            { "3", "Occupied by other" }, { "4", "Occupation not available" }, { "5", "Not occupied" },
            { "6", "Designation denomination shortage" }, { "9", "Cancel change shortage" },
            { "10", "Change shortage" }, { "11", "Exclusive error" }, { "12", "Dispensed change inconsistency" },
            { "13", "Autorecovery failure" }, { "15", "User authentication failure" },
            { "16", "Number of session over" }, { "17", "Occupied by itself" },
            { "20", "Session not available" }, { "21", "Invalid session" }, { "22", "Session timeout" },
            { "26", "Manual deposit disagreement" }, { "32", "Verification failed" },
            { "33", "IF cassette illegal denomination" }, { "34", "Shortage of capacity of stacker" },
            { "35", "CI-Server communication error" }, { "36", "Number of registration over" },
            { "40", "Invalid cassette number" }, { "41", "Improper cassette" },
            { "43", "Exchange rate error" }, { "96", "Duplicate transaction" }, { "98", "Parameter error" },
            { "99", "Program inner error" }, { "100", "Device error" }
        };

        /// <summary>
        /// FCC state codes; lookup is by key, so entry order does not matter, and a code with no
        /// entry, such as "22", reads as Unknown and classifies as Attention.
        /// </summary>
        private static readonly Dictionary<string, string> fccState = new(StringComparer.Ordinal)
        {
            { "0", "Initializing" }, { "1", "Idle" }, { "2", "At Starting change" },
            { "3", "Waiting insertion of cash" }, { "4", "Counting" }, { "5", "Dispensing" },
            { "6", "Waiting removal of cash in reject" }, { "7", "Waiting removal of cash out" },
            { "8", "Resetting" }, { "9", "Canceling of Change operation" }, { "10", "Calculating Change amount" },
            { "11", "Canceling Deposit" }, { "12", "Collecting" }, { "13", "Error" }, { "14", "Upload firmware" },
            { "15", "Reading log" }, { "16", "Waiting Replenishment" }, { "17", "Counting Replenishment" },
            { "18", "Unlocking" }, { "19", "Waiting inventory" }, { "20", "Fixed deposit amount" },
            { "21", "Fixed dispense amount" }, { "23", "Waiting Cancellation" }, { "30", "Auto Recovery" },
            { "40", "Program Busy" }, { "24", "Counted" }, { "25", "Waiting deposit end" },
            { "26", "Waiting removal of COFT" }, { "27", "Sealing" }, { "28", "Device RAS" },
            { "41", "Waiting update" }
        };

        /// <summary>
        /// Device state codes are matched as exact ordinal strings, so a padded form like "01000"
        /// is not "1000" and falls to Unknown.
        /// </summary>
        private static readonly Dictionary<string, string> deviceState = new(StringComparer.Ordinal)
        {
            { "0", "STATE_INITIALIZE" }, { "1000", "STATE_IDLE" }, { "1500", "STATE_IDLE_OCCUPY" },
            { "2000", "STATE_DEPOSIT_BUSY" }, { "2050", "STATE_DEPOSIT_COUNTING" }, { "2055", "STATE_DEPOSIT_END" },
            { "2100", "STATE_WAIT_STORE" }, { "2200", "STATE_STORE_BUSY" }, { "2300", "STATE_STORE_END" },
            { "2500", "STATE_WAIT_RETURN" }, { "2600", "STATE_COUNT_BUSY" }, { "2610", "STATE_COUNT_COUNTING" },
            { "2700", "STATE_REPLENISH_BUSY" }, { "3000", "STATE_DISPENSE_BUSY" }, { "3100", "STATE_WAIT_DISPENSE" },
            { "4000", "STATE_REFILL" }, { "4050", "STATE_REFILL_COUNTING" }, { "4055", "STATE_REFILL_END" },
            { "5000", "STATE_RESET" }, { "6000", "STATE_COLLECT_BUSY" }, { "6500", "STATE_VERIFY_BUSY" },
            { "6600", "STATE_VERIFYCOLLECT_BUSY" }, { "7000", "STATE_INVENTORY_CLEAR" },
            { "7100", "STATE_INVENTORY_ADJUST" }, { "8000", "STATE_DOWNLOAD_BUSY" }, { "8100", "STATE_LOG_READ_BUSY" },
            { "9100", "STATE_BUSY" }, { "9200", "STATE_ERROR" }, { "9300", "STATE_COM_ERROR" },
            { "9400", "STATE_WAIT_FOR_RESET" }, { "9500", "STATE_CONFIG_ERROR" },
            { "50000", "STATE_LOCKED_BY_OTHER_SESSION" }
        };

        /// <summary>Operator text for a result code: the localized resource when there is one, the
        /// English wire text otherwise.</summary>
        public static string GetTranslatedResultStatus(string code)
        {
            // GetResultStatus maps null and unlisted codes alike to the "Unknown" sentinel checked
            // next.
            var text = GetResultStatus(code);
            // Example: "99" looks up "result_99" and falls back to "Program inner error"; an
            // unlisted "7" or a null code looks up "result_unknown" instead and falls back to
            // "Unknown".
            if (text == "Unknown") code = "unknown";
            // GetString returning null means no localized entry exists for that key, so the
            // English text is shown.
            return Language.ResourceManager.GetString("result_" + code) ?? text;
        }

        public static string GetTranslatedDeviceState(string code)
        {
            var text = GetDeviceState(code);
            // Same pattern with the "dev_" prefix: "9200" tries "dev_9200", then "STATE_ERROR".
            if (text == "Unknown") code = "unknown";
            return Language.ResourceManager.GetString("dev_" + code) ?? text;
        }

        public static string GetTranslatedFCCState(string code)
        {
            var text = GetFCCState(code);
            // Same pattern with the "fcc_" prefix, so every unlisted FCC code shares the one
            // "fcc_unknown" resource.
            if (text == "Unknown") code = "unknown";
            return Language.ResourceManager.GetString("fcc_" + code) ?? text;
        }

        public static DeviceCondition GetFCCCondition(string code)
        {
            // Example: "4" (Counting) is listed but not named below, so it is Busy; "22" or null
            // is unlisted and becomes Attention, as does "26", the COFT removal wait.
            return code switch
            {
                "1" => DeviceCondition.Ready,
                "13" => DeviceCondition.Error,
                // "Waiting Cancellation" (23) is the FCC's own answer to a cancel sent while a
                // cancellable operation is in progress — the cancel IS awaited, not in flight.
                "23" or "14" or "26" or "30" or "41" or "0" or "6" or "7" or "8" => DeviceCondition.Attention,
                _ => GetFCCState(code) == "Unknown" ? DeviceCondition.Attention : DeviceCondition.Busy
            };
        }

        public static DeviceCondition GetDeviceCondition(string code)
        {
            // Example: "2050" (deposit counting) comes out Busy, "50000" (locked by another
            // session) Attention, and an unlisted "1234" Attention too.
            return code switch
            {
                // Idle-occupy still sits in the session; a locked session must not count as free.
                "1000" or "1500" => DeviceCondition.Ready,
                "9500" or "9200" or "9300" => DeviceCondition.Error,
                "5000" or "2500" or "2100" or "3100" or "9400" or "0" or "50000" => DeviceCondition.Attention,
                _ => GetDeviceState(code) == "Unknown" ? DeviceCondition.Attention : DeviceCondition.Busy
            };
        }

        private static string GetResultStatus(string code)
        {
            // The null check comes first because a Dictionary lookup with a null key throws rather
            // than returning the default.
            return code is null ? "Unknown" : resultStatus.GetValueOrDefault(code, "Unknown");
        }

        private static string GetFCCState(string code)
        {
            return code is null ? "Unknown" : fccState.GetValueOrDefault(code, "Unknown");
        }

        private static string GetDeviceState(string state)
        {
            return state is null ? "Unknown" : deviceState.GetValueOrDefault(state, "Unknown");
        }
    }
}
