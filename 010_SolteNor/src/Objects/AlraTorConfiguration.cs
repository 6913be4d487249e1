using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace SolteNor.Objects
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class AlraTorConfiguration
    {

        private string storeNameField;

        private int storeBranchField;

        private string storeAddress1Field;

        private string storeAddress2Field;

        private string storeAddress3Field;

        private string networkEnabledField;

        private string iP_AddressField;

        private string iP_SubnetField;

        private string iP_GatewayField;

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

        private int checkAndTrimThresholdField;

        private int trimAndTrimThresholdField;

        private int trimmingDelayField;

        private string tillBackDoorField;

        private string liftCoinField;

        private string printSuspectField;

        private string localPrinterField;

        private string localKeypadField;

        private string localLCDField;

        private int maximumNoteValueField;

        private int discrepancyRetriesField;

        private string doEndDayField;

        private int endDayHourField;

        private int endDayMinuteField;

        private int alertTriggerField;

        private int alertPrintField;

        private string endDayDoneField;

        private string enterAtEndShiftField;

        private string autoEndDayFromEPOSField;

        private string autoEndShiftFromEPOSField;

        private string autoStartShiftAfterEndShiftField;

        private int allowedKeyPadFunctionsField;

        private string autoCreditFromEPOSField;

        private string autoDebitFromEPOSField;

        private int handShakeDestinationField;

        private int ePOSDataSourceField;

        private int timeOutSecondsField;

        private string poundCharDisplayField;

        private string poundCharPrintedField;

        private int thousandSeparatorField;

        private int decimalSeparatorField;

        private int averageCupWeightField;

        private int movementCapField;

        private float valueInTillField;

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

        private string currency_ShortNameField;

        private string currency_LongNameField;

        private string currency_PenceValueField;

        private string currency_BagQtyField;

        private string currency_IsCoinField;

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
        public string Currency_LongName
        {
            get
            {
                return this.currency_LongNameField;
            }
            set
            {
                string name = value.Replace("\"", "");
                this.currency_LongNameField = name;
            }
        }

        /// <remarks/>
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

        /// <remarks/>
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

        /// <remarks/>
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
