/*
 * Turns numeric status codes, received as strings, into display text for three separate code sets:
 * operation results, device states and FCC states. Each public method first runs the code through
 * its private switch to get English text. If the code is not in that table, it replaces the code
 * with "unknown" so that every unlisted code shares one resource key. It then asks the Language
 * resources for a localized string under a prefix plus the code, and returns the English text when
 * no resource exists. No state is kept; each call stands alone.
 */
namespace PrideVia.Solneren
{
    /// <summary>
    /// Static and stateless, so the methods can be called from any thread without setup.
    /// </summary>
    public static class SolnerenStatusCodes
    {
        /// <summary>
        /// Example: "3" looks up "result_3" and, if that resource is missing, returns "Occupied by
        /// other". "7" is not in the table, so it looks up "result_unknown" and falls back to
        /// "Unknown".
        /// </summary>
        public static string GetTranslatedResultStatus(string code)
        {
            string solnerenResult = GetResultStatus(code);
            // This test works only because no case in GetResultStatus returns the literal
            // "Unknown", so it reliably means "fell to default". Renaming that fallback text in
            // the switch would silently break the shared unknown key.
            if (solnerenResult == "Unknown")
            {
                code = "unknown";
            }
            // ResourceManager.GetString returns null for a missing key, and ?? turns that into the
            // English text. A null code reaches the switch default, so it becomes "unknown" and
            // never builds a key from null.
            return Properties.Language.ResourceManager.GetString("result_" + code) ?? solnerenResult;
        }

        /// <summary>
        /// Same flow as the result lookup but with the "dev_" key prefix. Device codes use a wider
        /// range, so "1000" looks up "dev_1000" with "STATE_IDLE" as the fallback.
        /// </summary>
        public static string GetTranslatedDeviceState(string code)
        {
            string solnerenResult = GetDeviceState(code);
            if (solnerenResult == "Unknown")
            {
                code = "unknown";
            }
            // The fallback here is the constant-style name such as "STATE_ERROR", not a sentence,
            // so untranslated device states show in that form.
            return Properties.Language.ResourceManager.GetString("dev_" + code) ?? solnerenResult;
        }

        /// <summary>
        /// Same flow with the "fcc_" prefix and the FCC state table.
        /// </summary>
        public static string GetTranslatedFCCState(string code)
        {
            string solnerenResult = GetFCCState(code);
            if (solnerenResult == "Unknown")
            {
                code = "unknown";
            }
            return Properties.Language.ResourceManager.GetString("fcc_" + code) ?? solnerenResult;
        }

        /// <summary>
        /// Exact, case-sensitive string match with no trimming or number parsing, so " 3" or "03"
        /// count as unknown. Codes missing from the sequence, such as "7", "8", "14" or "42", also
        /// map to "Unknown".
        /// </summary>
        private static string GetResultStatus(string code)
        {

            switch (code)
            {
                case "0":
                    return "Success";
                case "1":
                    return "Cancel";
                case "2":
                    return "Reset";
                case "3":
                    return "Occupied by other";
                case "4":
                    return "Occupation not available";
                case "5":
                    return "Not occupied";
                case "6":
                    return "Designation denomination shortage";
                case "9":
                    return "Cancel change shortage";
                case "10":
                    return "Change shortage";
                case "11":
                    return "Exclusive error";
                case "12":
                    return "Dispensed change inconsistency";
                case "13":
                    return "Autorecovery failure";
                case "15":
                    return "User authentication failure";
                case "16":
                    return "Number of session over";
                case "17":
                    return "Occupied by itself";
                case "20":
                    return "Session not available";
                case "21":
                    return "Invalid session";
                case "22":
                    return "Session timeout";
                case "26":
                    return "Manual deposit disagreement";
                case "32":
                    return "Verification failed";
                case "33":
                    return "IF cassette illegal denomination";
                case "34":
                    return "Shortage of capacity of stacker";
                case "35":
                    return "CI-Server communication error";
                case "36":
                    return "Number of registration over";
                case "40":
                    return "Invalid cassette number";
                case "41":
                    return "Improper cassette";
                case "43":
                    return "Exchange rate error";
                case "96":
                    return "Duplicate transaction";
                case "98":
                    return "Parameter error";
                case "99":
                    return "Program inner error";
                case "100":
                    return "Device error";
                default:
                    return "Unknown";
            }

        }

        /// <summary>
        /// Case order has no effect on the result; "24" through "28" are listed after "40" but
        /// match the same way. Missing values such as "22" and "29" return "Unknown", which the
        /// caller then turns into the "fcc_unknown" key.
        /// </summary>
        private static string GetFCCState(string code)
        {
            switch (code)
            {
                case "0":
                    return "Initializing";
                case "1":
                    return "Idle";
                case "2":
                    return "At Starting change";
                case "3":
                    return "Waiting insertion of cash";
                case "4":
                    return "Counting";
                case "5":
                    return "Dispensing";
                case "6":
                    return "Waiting removal of cash in reject";
                case "7":
                    return "Waiting removal of cash out";
                case "8":
                    return "Resetting";
                case "9":
                    return "Canceling of Change operation";
                case "10":
                    return "Calculating Change amount";
                case "11":
                    return "Canceling Deposit";
                case "12":
                    return "Collecting";
                case "13":
                    return "Error";
                case "14":
                    return "Upload firmware";
                case "15":
                    return "Reading log";
                case "16":
                    return "Waiting Replenishment";
                case "17":
                    return "Counting Replenishment";
                case "18":
                    return "Unlocking";
                case "19":
                    return "Waiting inventory";
                case "20":
                    return "Fixed deposit amount";
                case "21":
                    return "Fixed dispense amount";
                case "23":
                    return "Waiting Cancellation";
                case "30":
                    return "Auto Recovery";
                case "40":
                    return "Program Busy";
                case "24":
                    return "Counted";
                case "25":
                    return "Waiting deposit end";
                case "26":
                    return "Waiting removal of COFT";
                case "27":
                    return "Sealing";
                case "28":
                    return "Device RAS";
                case "41":
                    return "Waiting update";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Device states are four- or five-digit strings grouped by thousands by area, such as 2xxx
        /// for deposit and 9xxx for busy and error states. The match is exact, so "1000.0" or
        /// "01000" fall to default.
        /// </summary>
        private static string GetDeviceState(string state)
        {
            switch (state)
            {
                case "0":
                    return "STATE_INITIALIZE";
                case "1000":
                    return "STATE_IDLE";
                case "1500":
                    return "STATE_IDLE_OCCUPY";
                case "2000":
                    return "STATE_DEPOSIT_BUSY";
                case "2050":
                    return "STATE_DEPOSIT_COUNTING";
                case "2055":
                    return "STATE_DEPOSIT_END";
                case "2100":
                    return "STATE_WAIT_STORE";
                case "2200":
                    return "STATE_STORE_BUSY";
                case "2300":
                    return "STATE_STORE_END";
                case "2500":
                    return "STATE_WAIT_RETURN";
                case "2600":
                    return "STATE_COUNT_BUSY";
                case "2610":
                    return "STATE_COUNT_COUNTING";
                case "2700":
                    return "STATE_REPLENISH_BUSY";
                case "3000":
                    return "STATE_DISPENSE_BUSY";
                case "3100":
                    return "STATE_WAIT_DISPENSE";
                case "4000":
                    return "STATE_REFILL";
                case "4050":
                    return "STATE_REFILL_COUNTING";
                case "4055":
                    return "STATE_REFILL_END";
                case "5000":
                    return "STATE_RESET";
                case "6000":
                    return "STATE_COLLECT_BUSY";
                case "6500":
                    return "STATE_VERIFY_BUSY";
                case "6600":
                    return "STATE_VERIFYCOLLECT_BUSY";
                case "7000":
                    return "STATE_INVENTORY_CLEAR";
                case "7100":
                    return "STATE_INVENTORY_ADJUST";
                case "8000":
                    return "STATE_DOWNLOAD_BUSY";
                case "8100":
                    return "STATE_LOG_READ_BUSY";
                case "9100":
                    return "STATE_BUSY";
                case "9200":
                    return "STATE_ERROR";
                case "9300":
                    return "STATE_COM_ERROR";
                case "9400":
                    return "STATE_WAIT_FOR_RESET";
                case "9500":
                    return "STATE_CONFIG_ERROR";
                // This is the only five-digit code, and it must be passed exactly as "50000".
                case "50000":
                    return "STATE_LOCKED_BY_OTHER_SESSION";
                // Must stay the literal "Unknown", because GetTranslatedDeviceState compares
                // against it to choose the "dev_unknown" key.
                default:
                    return "Unknown";
            }
        }
    }
}
