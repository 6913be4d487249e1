using Microsoft.Extensions.Logging;

namespace PrideVia.Solneren;

/// <summary>
/// Collected/Change/Exchange on an inventory cassette hang until it is emptied, and inventory
/// cassettes in a CM5 BC set cannot be removed with COFT in place — EXP-COFT-01 (only loader,
/// reject and COFT pocket can). The FCC's own answer is "clear the COFT out" (Error/0x1D, then its
/// event log: COFT removed). Real RBW behaviour: the FCC only asks for that while it holds
/// in-process deposited notes, otherwise it quietly reclassifies COFT as collected cash — and the
/// Counter Clear option can move it the other way: Auto = 0x1D on entering Error (the banknotes are
/// rejected), Manual = 0x1E (the application decides), None = never (Error/0x1A). On real hardware
/// Collect is consequently answered by an Error/0x1D ~1s later (sometimes after a 0x0E setting
/// cycle). POS Easy Pay works because the operator sees and taps the removal screen.
/// </summary>
public static class CoftRemoval
{
    /// <summary>FCC state parked on "remove the COFT" (TCPIP_CLASS_ST_REQ_SUPPLY_REMOVE_COFT).</summary>
    public const string WaitingState = "26";

    // Collect in-progress states (Collecting, Waiting inventory): the FCC only asks once it is done
    // with them, so wait while it is still busy before giving up.
    private static readonly string[] CollectSettlingStates = { "12", "19" };
    private static readonly TimeSpan SettleTimeout = TimeSpan.FromSeconds(30);

    // Grace window for the FCC to actually reflect the request in its state after the command is
    // acknowledged — notes closed out of an abandoned deposit are counted with a few seconds of
    // settling behind several status sources, and the FCC does not always answer a 0x0E setting
    // cycle at all (observed on real hardware: the state just stays where it is).
    private static readonly TimeSpan RequestGrace = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Polls FCC status until it reports "waiting for COFT removal", settles, or the request stops
    /// being honoured. This returning true means the machine STATE acknowledged the request (or
    /// could not be read) — it does NOT mean 0x11 is truly discardable, so the caller must still
    /// prove the mode before issuing 0x11 (false = not acknowledged in time).
    /// </summary>
    public static async Task<bool> WaitForRequestAsync(SolnerenClient client, ILogger logger)
    {
        // The settle deadline is fixed on entry. After 30 s even "Collecting"/"Waiting inventory"
        // stop counting as progress, so the whole wait is at most about 35 s plus one poll.
        var settleDeadline = DateTime.UtcNow + SettleTimeout;
        // Set on the first read that is neither a settling state nor the waiting state, and never
        // reset. A later return to a settling state pauses the check but does not restart the 5 s
        // window.
        DateTime? graceEnd = null;
        while (true)
        {
            string code;
            try
            {
                code = (await client.GetStatus()).StatusResponse.Status.Code;
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "FCC status read failed");
                // True here only means the state could not be checked. The caller still has to
                // prove the mode before issuing 0x11.
                return true; // cannot observe the state — let the caller's own failure handling speak
            }
            if (code == WaitingState) return true;

            var now = DateTime.UtcNow;
            // Any unlisted state, or a settling state once the deadline has passed, counts toward
            // the grace window.
            if (!CollectSettlingStates.Contains(code) || now >= settleDeadline)
            {
                graceEnd ??= now + RequestGrace;
                if (now >= graceEnd)
                {
                    logger.LogWarning("COFT clear collect: the FCC did not ask for the COFT to be removed (state {State}); " +
                                      "COFT Counter Clear may be on Auto", code);
                    return false;
                }
            }
            // Polled every 500 ms with no cancellation, so the loop ends only through one of the
            // returns.
            await Task.Delay(500);
        }
    }
}
