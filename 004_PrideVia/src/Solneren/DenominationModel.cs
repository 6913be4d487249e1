using System.Collections.Generic;

namespace PrideVia.Solneren
{
    /// <summary>
    ///     Represents the status of the Cash Recycler, including its states, denominations and total value.
    /// </summary>
    public class StatusModel
    {
        /// <summary>Gets or sets the ROM version of the cash recycler.</summary>
        public string RomVersion { get; set; }

        /// <summary>Gets or sets the RB/W Model.</summary>
        public string RBWModel { get; set; }

        /// <summary>Gets or sets the RC/W Model.</summary>
        public string RCWModel { get; set; }

        /// <summary>
        ///     Gets or sets the FCC status text.
        /// </summary>
        public string FccStatus { get; set; }

        /// <summary>
        ///     Gets or sets the raw wire code of the FCC state (the translated <see cref="FccStatus"/> is
        ///     not stable across cultures or releases).
        /// </summary>
        public string FccCode { get; set; } = "";

        public string CoinsState { get; set; }

        public string NotesState { get; set; }

        /// <summary>
        /// The constructor does not set the three conditions or FccCode. They keep their defaults
        /// until the caller assigns them.
        /// </summary>
        public DeviceCondition FccCondition { get; set; }
        public DeviceCondition CoinsCondition { get; set; }
        public DeviceCondition NotesCondition { get; set; }

        /// <summary>
        /// An int in cents, so 12.50 is stored as 1250.
        /// </summary>
        public int TotalCents { get; set; }

        public List<DenominationModel> Denominations { get; set; }

        public StatusModel(string romVersion, string rbwModel, string rcwModel, string fccStatus, string coinsState, string notesState, List<DenominationModel> denominations, int totalCents)
        {
            RomVersion = romVersion;
            RBWModel = rbwModel;
            RCWModel = rcwModel;
            FccStatus = fccStatus;
            CoinsState = coinsState;
            NotesState = notesState;
            // The list reference is kept, not copied. Later changes to the caller's list show
            // here.
            Denominations = denominations;
            TotalCents = totalCents;
        }
    }

    /// <summary>
    /// One denomination row: value, piece count and a raw int status, as passed in.
    /// </summary>
    public class DenominationModel
    {
        public int Value { get; set; }
        public int Count { get; set; }
        public int Status { get; set; }
        public DenominationModel(int value, int count, int status)
        {
            Value = value;
            Count = count;
            Status = status;
        }
    }
}
