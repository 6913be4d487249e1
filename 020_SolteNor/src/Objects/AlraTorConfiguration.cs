/*
 * Holds one device configuration for XmlSerializer: each public property maps to a child element
 * of the same name under an unqualified AlraTorConfiguration root element. Every property stores
 * and returns its backing field as is, except Currency_LongName, whose setter removes double
 * quotes. Many settings that look numeric or yes/no are typed as string, so their text passes
 * through unchanged, while the int and float ones are parsed by the serializer.
 */
using System;

namespace SolteNor.Objects
{
    /// <summary>
    /// AnonymousType gives the class no named type in a generated schema; the root attribute sets
    /// an empty namespace and forbids a nil root element.
    /// </summary>
    [global::System.Xml.Serialization.XmlType(AnonymousType = true)]
    [global::System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class AlraTorConfiguration
    {

        /// <summary>
        /// The fields are private, so XmlSerializer reaches them only through the public
        /// properties, which need both a public get and a public set to be read and written.
        /// </summary>
        private string storeNameField;

        /// <summary>
        /// For int fields, an element missing from the XML leaves the value at 0, and text that is
        /// not a valid xs:int makes Deserialize throw InvalidOperationException.
        /// </summary>
        private int storeBranchField;

        /// <summary>
        /// Address lines, like every string field, stay null when their element is absent, not
        /// empty.
        /// </summary>
        private string storeAddress1Field;

        private string storeAddress2Field;

        private string storeAddress3Field;

        /// <summary>
        /// Kept as text rather than bool, so the XML may spell the value any way it likes and
        /// callers must interpret it themselves.
        /// </summary>
        private string networkEnabledField;

        /// <summary>
        /// The address, subnet and gateway are stored as given, with no parsing or check of their
        /// form.
        /// </summary>
        private string iP_AddressField;

        private string iP_SubnetField;

        private string iP_GatewayField;

        /// <summary>
        /// TillCurrency and TillDenominations are whole numbers, and a decimal in the XML fails to
        /// parse.
        /// </summary>
        private int tillCurrencyField;

        private string nameField;

        private int tillField;

        private int tillDenominationsField;

        private int displaySizeField;

        private int languageField;

        private int tillTypeField;

        private int coinReadsField;

        private int noteReadsField;

        private int liftReadsField;

        private int controlReadsField;

        private int calibrationReadsField;

        /// <summary>
        /// Both thresholds and TrimmingDelay are ints, so fractional values cannot be held here.
        /// </summary>
        private int checkAndTrimThresholdField;

        private int trimAndTrimThresholdField;

        private int trimmingDelayField;

        /// <summary>
        /// The fields from TillBackDoor to LocalLCD are strings, so their values are not limited to
        /// true or false.
        /// </summary>
        private string tillBackDoorField;

        private string liftCoinField;

        private string printSuspectField;

        private string localPrinterField;

        private string localKeypadField;

        private string localLCDField;

        private int maximumNoteValueField;

        private int discrepancyRetriesField;

        /// <summary>
        /// DoEndDay and EndDayDone are strings, while EndDayHour and EndDayMinute are ints with no
        /// range check, so an hour of 25 is stored as given.
        /// </summary>
        private string doEndDayField;

        private int endDayHourField;

        private int endDayMinuteField;

        private int alertTriggerField;

        private int alertPrintField;

        private string endDayDoneField;

        private string enterAtEndShiftField;

        /// <summary>
        /// The EPOS-related flags are strings and are stored without interpretation.
        /// </summary>
        private string autoEndDayFromEPOSField;

        private string autoEndShiftFromEPOSField;

        private string autoStartShiftAfterEndShiftField;

        /// <summary>
        /// AllowedKeyPadFunctions is a single int and is stored as read, with no check of its
        /// value.
        /// </summary>
        private int allowedKeyPadFunctionsField;

        private string autoCreditFromEPOSField;

        private string autoDebitFromEPOSField;

        private int handShakeDestinationField;

        private int ePOSDataSourceField;

        private int timeOutSecondsField;

        /// <summary>
        /// The two pound-character settings are strings, so a character or a numeric code can both
        /// be held as written.
        /// </summary>
        private string poundCharDisplayField;

        private string poundCharPrintedField;

        /// <summary>
        /// The separators are ints, not characters, so the XML must give a number for them.
        /// </summary>
        private int thousandSeparatorField;

        private int decimalSeparatorField;

        private int averageCupWeightField;

        private int movementCapField;

        /// <summary>
        /// A float keeps about seven significant digits: 1234567.89 is stored as 1234567.875,
        /// because floats between 2^20 and 2^21 are spaced 0.125 apart.
        /// </summary>
        private float valueInTillField;

        /// <summary>
        /// The fields from CupWeight to RejectPercentage are strings, so a number or a delimited
        /// list keeps its exact text and is not parsed here.
        /// </summary>
        private string cupWeightField;

        private string noteFactorField;

        private string maxConfidenceField;

        private string liftWeightField;

        private string maxMovementField;

        private string minConfidenceField;

        private string gainField;

        private string rejectThresholdField;

        private string trimmingThresholdField;

        private string channelField;

        private string cupField;

        private string gramWeightField;

        private string calibrationWeightField;

        private string maxAllowedField;

        private string optimumNumberField;

        private string rejectPercentageField;

        /// <summary>
        /// The currency fields are strings, including the pence value, bag quantity and coin flag,
        /// so callers must convert them.
        /// </summary>
        private string currency_ShortNameField;

        private string currency_LongNameField;

        private string currency_PenceValueField;

        private string currency_BagQtyField;

        private string currency_IsCoinField;

        /// <summary>
        /// The setter stores the value as is, with no trimming or length check; the same holds for
        /// every property except Currency_LongName.
        /// </summary>
        public string StoreName
        {
            get
            {
                return this.storeNameField;
            }
            set
            {
                this.storeNameField = value;
            }
        }

        /// <summary>
        /// The int properties take whatever the serializer parsed, including negative values.
        /// </summary>
        public int StoreBranch
        {
            get
            {
                return this.storeBranchField;
            }
            set
            {
                this.storeBranchField = value;
            }
        }

        public string StoreAddress1
        {
            get
            {
                return this.storeAddress1Field;
            }
            set
            {
                this.storeAddress1Field = value;
            }
        }

        public string StoreAddress2
        {
            get
            {
                return this.storeAddress2Field;
            }
            set
            {
                this.storeAddress2Field = value;
            }
        }

        public string StoreAddress3
        {
            get
            {
                return this.storeAddress3Field;
            }
            set
            {
                this.storeAddress3Field = value;
            }
        }

        public string NetworkEnabled
        {
            get
            {
                return this.networkEnabledField;
            }
            set
            {
                this.networkEnabledField = value;
            }
        }

        public string IP_Address
        {
            get
            {
                return this.iP_AddressField;
            }
            set
            {
                this.iP_AddressField = value;
            }
        }

        public string IP_Subnet
        {
            get
            {
                return this.iP_SubnetField;
            }
            set
            {
                this.iP_SubnetField = value;
            }
        }

        public string IP_Gateway
        {
            get
            {
                return this.iP_GatewayField;
            }
            set
            {
                this.iP_GatewayField = value;
            }
        }

        public int TillCurrency
        {
            get
            {
                return this.tillCurrencyField;
            }
            set
            {
                this.tillCurrencyField = value;
            }
        }

        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        public int Till
        {
            get
            {
                return this.tillField;
            }
            set
            {
                this.tillField = value;
            }
        }

        public int TillDenominations
        {
            get
            {
                return this.tillDenominationsField;
            }
            set
            {
                this.tillDenominationsField = value;
            }
        }

        public int DisplaySize
        {
            get
            {
                return this.displaySizeField;
            }
            set
            {
                this.displaySizeField = value;
            }
        }

        public int Language
        {
            get
            {
                return this.languageField;
            }
            set
            {
                this.languageField = value;
            }
        }

        public int TillType
        {
            get
            {
                return this.tillTypeField;
            }
            set
            {
                this.tillTypeField = value;
            }
        }

        public int CoinReads
        {
            get
            {
                return this.coinReadsField;
            }
            set
            {
                this.coinReadsField = value;
            }
        }

        public int NoteReads
        {
            get
            {
                return this.noteReadsField;
            }
            set
            {
                this.noteReadsField = value;
            }
        }

        public int LiftReads
        {
            get
            {
                return this.liftReadsField;
            }
            set
            {
                this.liftReadsField = value;
            }
        }

        public int ControlReads
        {
            get
            {
                return this.controlReadsField;
            }
            set
            {
                this.controlReadsField = value;
            }
        }

        public int CalibrationReads
        {
            get
            {
                return this.calibrationReadsField;
            }
            set
            {
                this.calibrationReadsField = value;
            }
        }

        public int CheckAndTrimThreshold
        {
            get
            {
                return this.checkAndTrimThresholdField;
            }
            set
            {
                this.checkAndTrimThresholdField = value;
            }
        }

        public int TrimAndTrimThreshold
        {
            get
            {
                return this.trimAndTrimThresholdField;
            }
            set
            {
                this.trimAndTrimThresholdField = value;
            }
        }

        public int TrimmingDelay
        {
            get
            {
                return this.trimmingDelayField;
            }
            set
            {
                this.trimmingDelayField = value;
            }
        }

        public string TillBackDoor
        {
            get
            {
                return this.tillBackDoorField;
            }
            set
            {
                this.tillBackDoorField = value;
            }
        }

        public string LiftCoin
        {
            get
            {
                return this.liftCoinField;
            }
            set
            {
                this.liftCoinField = value;
            }
        }

        public string PrintSuspect
        {
            get
            {
                return this.printSuspectField;
            }
            set
            {
                this.printSuspectField = value;
            }
        }

        public string LocalPrinter
        {
            get
            {
                return this.localPrinterField;
            }
            set
            {
                this.localPrinterField = value;
            }
        }

        public string LocalKeypad
        {
            get
            {
                return this.localKeypadField;
            }
            set
            {
                this.localKeypadField = value;
            }
        }

        public string LocalLCD
        {
            get
            {
                return this.localLCDField;
            }
            set
            {
                this.localLCDField = value;
            }
        }

        public int MaximumNoteValue
        {
            get
            {
                return this.maximumNoteValueField;
            }
            set
            {
                this.maximumNoteValueField = value;
            }
        }

        public int DiscrepancyRetries
        {
            get
            {
                return this.discrepancyRetriesField;
            }
            set
            {
                this.discrepancyRetriesField = value;
            }
        }

        public string DoEndDay
        {
            get
            {
                return this.doEndDayField;
            }
            set
            {
                this.doEndDayField = value;
            }
        }

        public int EndDayHour
        {
            get
            {
                return this.endDayHourField;
            }
            set
            {
                this.endDayHourField = value;
            }
        }

        public int EndDayMinute
        {
            get
            {
                return this.endDayMinuteField;
            }
            set
            {
                this.endDayMinuteField = value;
            }
        }

        public int AlertTrigger
        {
            get
            {
                return this.alertTriggerField;
            }
            set
            {
                this.alertTriggerField = value;
            }
        }

        public int AlertPrint
        {
            get
            {
                return this.alertPrintField;
            }
            set
            {
                this.alertPrintField = value;
            }
        }

        public string EndDayDone
        {
            get
            {
                return this.endDayDoneField;
            }
            set
            {
                this.endDayDoneField = value;
            }
        }

        public string EnterAtEndShift
        {
            get
            {
                return this.enterAtEndShiftField;
            }
            set
            {
                this.enterAtEndShiftField = value;
            }
        }

        public string AutoEndDayFromEPOS
        {
            get
            {
                return this.autoEndDayFromEPOSField;
            }
            set
            {
                this.autoEndDayFromEPOSField = value;
            }
        }

        public string AutoEndShiftFromEPOS
        {
            get
            {
                return this.autoEndShiftFromEPOSField;
            }
            set
            {
                this.autoEndShiftFromEPOSField = value;
            }
        }

        public string AutoStartShiftAfterEndShift
        {
            get
            {
                return this.autoStartShiftAfterEndShiftField;
            }
            set
            {
                this.autoStartShiftAfterEndShiftField = value;
            }
        }

        public int AllowedKeyPadFunctions
        {
            get
            {
                return this.allowedKeyPadFunctionsField;
            }
            set
            {
                this.allowedKeyPadFunctionsField = value;
            }
        }

        public string AutoCreditFromEPOS
        {
            get
            {
                return this.autoCreditFromEPOSField;
            }
            set
            {
                this.autoCreditFromEPOSField = value;
            }
        }

        public string AutoDebitFromEPOS
        {
            get
            {
                return this.autoDebitFromEPOSField;
            }
            set
            {
                this.autoDebitFromEPOSField = value;
            }
        }

        public int HandShakeDestination
        {
            get
            {
                return this.handShakeDestinationField;
            }
            set
            {
                this.handShakeDestinationField = value;
            }
        }

        public int EPOSDataSource
        {
            get
            {
                return this.ePOSDataSourceField;
            }
            set
            {
                this.ePOSDataSourceField = value;
            }
        }

        public int TimeOutSeconds
        {
            get
            {
                return this.timeOutSecondsField;
            }
            set
            {
                this.timeOutSecondsField = value;
            }
        }

        public string PoundCharDisplay
        {
            get
            {
                return this.poundCharDisplayField;
            }
            set
            {
                this.poundCharDisplayField = value;
            }
        }

        public string PoundCharPrinted
        {
            get
            {
                return this.poundCharPrintedField;
            }
            set
            {
                this.poundCharPrintedField = value;
            }
        }

        public int ThousandSeparator
        {
            get
            {
                return this.thousandSeparatorField;
            }
            set
            {
                this.thousandSeparatorField = value;
            }
        }

        public int DecimalSeparator
        {
            get
            {
                return this.decimalSeparatorField;
            }
            set
            {
                this.decimalSeparatorField = value;
            }
        }

        public int AverageCupWeight
        {
            get
            {
                return this.averageCupWeightField;
            }
            set
            {
                this.averageCupWeightField = value;
            }
        }

        public int MovementCap
        {
            get
            {
                return this.movementCapField;
            }
            set
            {
                this.movementCapField = value;
            }
        }

        /// <summary>
        /// Assigning a double to this property needs an explicit cast, which rounds as shown for
        /// the field.
        /// </summary>
        public float ValueInTill
        {
            get
            {
                return this.valueInTillField;
            }
            set
            {
                this.valueInTillField = value;
            }
        }

        public string CupWeight
        {
            get
            {
                return this.cupWeightField;
            }
            set
            {
                this.cupWeightField = value;
            }
        }

        public string NoteFactor
        {
            get
            {
                return this.noteFactorField;
            }
            set
            {
                this.noteFactorField = value;
            }
        }

        public string MaxConfidence
        {
            get
            {
                return this.maxConfidenceField;
            }
            set
            {
                this.maxConfidenceField = value;
            }
        }

        public string LiftWeight
        {
            get
            {
                return this.liftWeightField;
            }
            set
            {
                this.liftWeightField = value;
            }
        }

        public string MaxMovement
        {
            get
            {
                return this.maxMovementField;
            }
            set
            {
                this.maxMovementField = value;
            }
        }

        public string MinConfidence
        {
            get
            {
                return this.minConfidenceField;
            }
            set
            {
                this.minConfidenceField = value;
            }
        }

        public string Gain
        {
            get
            {
                return this.gainField;
            }
            set
            {
                this.gainField = value;
            }
        }

        public string RejectThreshold
        {
            get
            {
                return this.rejectThresholdField;
            }
            set
            {
                this.rejectThresholdField = value;
            }
        }

        public string TrimmingThreshold
        {
            get
            {
                return this.trimmingThresholdField;
            }
            set
            {
                this.trimmingThresholdField = value;
            }
        }

        public string Channel
        {
            get
            {
                return this.channelField;
            }
            set
            {
                this.channelField = value;
            }
        }

        public string Cup
        {
            get
            {
                return this.cupField;
            }
            set
            {
                this.cupField = value;
            }
        }

        public string GramWeight
        {
            get
            {
                return this.gramWeightField;
            }
            set
            {
                this.gramWeightField = value;
            }
        }

        public string CalibrationWeight
        {
            get
            {
                return this.calibrationWeightField;
            }
            set
            {
                this.calibrationWeightField = value;
            }
        }

        public string MaxAllowed
        {
            get
            {
                return this.maxAllowedField;
            }
            set
            {
                this.maxAllowedField = value;
            }
        }

        public string OptimumNumber
        {
            get
            {
                return this.optimumNumberField;
            }
            set
            {
                this.optimumNumberField = value;
            }
        }

        public string RejectPercentage
        {
            get
            {
                return this.rejectPercentageField;
            }
            set
            {
                this.rejectPercentageField = value;
            }
        }

        public string Currency_ShortName
        {
            get
            {
                return this.currency_ShortNameField;
            }
            set
            {
                this.currency_ShortNameField = value;
            }
        }

        public string Currency_LongName
        {
            get
            {
                return this.currency_LongNameField;
            }
            set
            {
                // Every double quote is removed, so "Pound" becomes Pound. The value must not be
                // null, since Replace is called on it, and single quotes and other characters are
                // kept.
                string q_removed = value.Replace("\"", "");
                this.currency_LongNameField = q_removed;
            }
        }

        public string Currency_PenceValue
        {
            get
            {
                return this.currency_PenceValueField;
            }
            set
            {
                this.currency_PenceValueField = value;
            }
        }

        public string Currency_BagQty
        {
            get
            {
                return this.currency_BagQtyField;
            }
            set
            {
                this.currency_BagQtyField = value;
            }
        }

        public string Currency_IsCoin
        {
            get
            {
                return this.currency_IsCoinField;
            }
            set
            {
                this.currency_IsCoinField = value;
            }
        }
    }
}
