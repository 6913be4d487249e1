/*
 * Bundles the RomVersion, RBWModel, RCWModel, FccStatus, CoinsState and NotesState strings with a
 * denomination list and a total into one object whose properties can all be reassigned. The
 * constructor copies each argument without validation.
 */
using System;
using System.Collections.Generic;

namespace PrideVia.Solneren
{
    public class StatusModel
    {
        public string RomVersion { get; set; }
        public string RBWModel { get; set; }
        public string RCWModel { get; set; }
        public string FccStatus { get; set; }
        public string CoinsState { get; set; }
        public string NotesState { get; set; }
        public int TotalCents { get; set; }
        public List<DenominationModel> Denominations { get; set; }
        public StatusModel(
            String romVersion,
            String rbwModel,
            String rcwModel,
            String fccStatus,
            String coinsState,
            String notesState,
            List<DenominationModel> denominations,
            int totalCents)
        {
            RomVersion = romVersion;
            RBWModel = rbwModel;
            RCWModel = rcwModel;
            FccStatus = fccStatus;
            CoinsState = coinsState;
            NotesState = notesState;
            // The list is held by reference, and the total is taken as passed rather than summed
            // from it.
            Denominations = denominations;
            TotalCents = totalCents;
        }

    }
}
