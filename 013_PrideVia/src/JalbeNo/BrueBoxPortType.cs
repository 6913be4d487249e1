namespace JalbeNo {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.solneren.co.jp/bruebox.wsdl", ConfigurationName="JalbeNo.BrueBoxPortType")]
    public interface BrueBoxPortType {
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="OccupyOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        OccupyOperationResponse OccupyOperation(OccupyOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="OccupyOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<OccupyOperationResponse> OccupyOperationAsync(OccupyOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ReleaseOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReleaseOperationResponse ReleaseOperation(ReleaseOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ReleaseOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<ReleaseOperationResponse> ReleaseOperationAsync(ReleaseOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="GetStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetStatusResponse GetStatus(GetStatusRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="GetStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<GetStatusResponse> GetStatusAsync(GetStatusRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="OpenOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        OpenOperationResponse OpenOperation(OpenOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="OpenOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<OpenOperationResponse> OpenOperationAsync(OpenOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CloseOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CloseOperationResponse CloseOperation(CloseOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CloseOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CloseOperationResponse> CloseOperationAsync(CloseOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ChangeOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ChangeOperationResponse ChangeOperation(ChangeOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ChangeOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<ChangeOperationResponse> ChangeOperationAsync(ChangeOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ChangeCancelOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ChangeCancelOperationResponse ChangeCancelOperation(ChangeCancelOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ChangeCancelOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<ChangeCancelOperationResponse> ChangeCancelOperationAsync(ChangeCancelOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="StartCashinOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartCashinOperationResponse StartCashinOperation(StartCashinOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="StartCashinOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<StartCashinOperationResponse> StartCashinOperationAsync(StartCashinOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="EndCashinOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        EndCashinOperationResponse EndCashinOperation(EndCashinOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="EndCashinOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<EndCashinOperationResponse> EndCashinOperationAsync(EndCashinOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CashinCancelOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CashinCancelOperationResponse CashinCancelOperation(CashinCancelOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CashinCancelOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CashinCancelOperationResponse> CashinCancelOperationAsync(CashinCancelOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CashoutOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CashoutOperationResponse CashoutOperation(CashoutOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CashoutOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CashoutOperationResponse> CashoutOperationAsync(CashoutOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CashoutATMOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CashoutATMOperationResponse CashoutATMOperation(CashoutATMOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CashoutATMOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CashoutATMOperationResponse> CashoutATMOperationAsync(CashoutATMOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="InventoryOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        InventoryOperationResponse InventoryOperation(InventoryOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="InventoryOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<InventoryOperationResponse> InventoryOperationAsync(InventoryOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ResetOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ResetOperationResponse ResetOperation(ResetOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ResetOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<ResetOperationResponse> ResetOperationAsync(ResetOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CollectOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CollectOperationResponse CollectOperation(CollectOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CollectOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CollectOperationResponse> CollectOperationAsync(CollectOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CounterClearOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CounterClearOperationResponse CounterClearOperation(CounterClearOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="CounterClearOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CounterClearOperationResponse> CounterClearOperationAsync(CounterClearOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="RegisterEventOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RegisterEventOperationResponse RegisterEventOperation(RegisterEventOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="RegisterEventOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<RegisterEventOperationResponse> RegisterEventOperationAsync(RegisterEventOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="UnRegisterEventOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UnRegisterEventOperationResponse UnRegisterEventOperation(UnRegisterEventOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="UnRegisterEventOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<UnRegisterEventOperationResponse> UnRegisterEventOperationAsync(UnRegisterEventOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="EventNotificationStatusOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        EventNotificationStatusOperationResponse EventNotificationStatusOperation(EventNotificationStatusOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="EventNotificationStatusOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<EventNotificationStatusOperationResponse> EventNotificationStatusOperationAsync(EventNotificationStatusOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="LoginUserOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LoginUserOperationResponse LoginUserOperation(LoginUserOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="LoginUserOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<LoginUserOperationResponse> LoginUserOperationAsync(LoginUserOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="LogoutUserOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LogoutUserOperationResponse LogoutUserOperation(LogioutUserOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="LogoutUserOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<LogoutUserOperationResponse> LogoutUserOperationAsync(LogioutUserOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="RomVersionOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RomVersionOperationResponse RomVersionOperation(RomVersionOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="RomVersionOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<RomVersionOperationResponse> RomVersionOperationAsync(RomVersionOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="StartDownloadOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartDownloadOperationResponse StartDownloadOperation(StartDownloadOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="StartDownloadOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<StartDownloadOperationResponse> StartDownloadOperationAsync(StartDownloadOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="StartLogreadOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartLogreadOperationResponse StartLogreadOperation(StartLogreadOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="StartLogreadOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<StartLogreadOperationResponse> StartLogreadOperationAsync(StartLogreadOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="UpdateManualDepositTotalOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UpdateManualDepositTotalOperationResponse UpdateManualDepositTotalOperation(UpdateManualDepositTotalOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="UpdateManualDepositTotalOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateManualDepositTotalOperationResponse> UpdateManualDepositTotalOperationAsync(UpdateManualDepositTotalOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="RefreshSalesTotalOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RefreshSalesTotalOperationResponse RefreshSalesTotalOperation(RefreshSalesTotalOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="RefreshSalesTotalOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<RefreshSalesTotalOperationResponse> RefreshSalesTotalOperationAsync(RefreshSalesTotalOperationRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ReturnCashOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReturnCashResponse ReturnCashOperation(ReturnCashRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="ReturnCashOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<ReturnCashResponse> ReturnCashOperationAsync(ReturnCashRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="EnableDenomOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        EnableDenomResponse EnableDenomOperation(EnableDenomRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="EnableDenomOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<EnableDenomResponse> EnableDenomOperationAsync(EnableDenomRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="DisableDenomOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        DisableDenomResponse DisableDenomOperation(DisableDenomRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="DisableDenomOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<DisableDenomResponse> DisableDenomOperationAsync(DisableDenomRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "PowerControlOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        PowerControlResponse PowerControlOperation(PowerControlRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "PowerControlOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<PowerControlResponse> PowerControlOperationAsync(PowerControlRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "AdjustTimeOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        AdjustTimeResponse AdjustTimeOperation(AdjustTimeRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "AdjustTimeOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<AdjustTimeResponse> AdjustTimeOperationAsync(AdjustTimeRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "StartReplenishmentFromEntranceOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        StartReplenishmentFromEntranceOperationResponse StartReplenishmentFromEntranceOperation(StartReplenishmentFromEntranceOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "StartReplenishmentFromEntranceOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<StartReplenishmentFromEntranceOperationResponse> StartReplenishmentFromEntranceOperationAsync(StartReplenishmentFromEntranceOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "EndReplenishmentFromEntranceOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        EndReplenishmentFromEntranceOperationResponse EndReplenishmentFromEntranceOperation(EndReplenishmentFromEntranceOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "EndReplenishmentFromEntranceOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<EndReplenishmentFromEntranceOperationResponse> EndReplenishmentFromEntranceOperationAsync(EndReplenishmentFromEntranceOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "ReplenishmentFromEntranceCancelOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        ReplenishmentFromEntranceCancelOperationResponse ReplenishmentFromEntranceCancelOperation(ReplenishmentFromEntranceCancelOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "ReplenishmentFromEntranceCancelOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<ReplenishmentFromEntranceCancelOperationResponse> ReplenishmentFromEntranceCancelOperationAsync(ReplenishmentFromEntranceCancelOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "StartReplenishmentFromCassetteOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        StartReplenishmentFromCassetteOperationResponse StartReplenishmentFromCassetteOperation(StartReplenishmentFromCassetteOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "StartReplenishmentFromCassetteOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<StartReplenishmentFromCassetteOperationResponse> StartReplenishmentFromCassetteOperationAsync(StartReplenishmentFromCassetteOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "EndReplenishmentFromCassetteOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        EndReplenishmentFromCassetteOperationResponse EndReplenishmentFromCassetteOperation(EndReplenishmentFromCassetteOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "EndReplenishmentFromCassetteOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<EndReplenishmentFromCassetteOperationResponse> EndReplenishmentFromCassetteOperationAsync(EndReplenishmentFromCassetteOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "LockUnitOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        LockUnitOperationResponse LockUnitOperation(LockUnitOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "LockUnitOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<LockUnitOperationResponse> LockUnitOperationAsync(LockUnitOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "UnLockUnitOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        UnLockUnitOperationResponse UnLockUnitOperation(UnLockUnitOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "UnLockUnitOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<UnLockUnitOperationResponse> UnLockUnitOperationAsync(UnLockUnitOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "OpenExitCoverOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        OpenExitCoverOperationResponse OpenExitCoverOperation(OpenExitCoverOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "OpenExitCoverOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<OpenExitCoverOperationResponse> OpenExitCoverOperationAsync(OpenExitCoverOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "CloseExitCoverOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        CloseExitCoverOperationResponse CloseExitCoverOperation(CloseExitCoverOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "CloseExitCoverOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<CloseExitCoverOperationResponse> CloseExitCoverOperationAsync(CloseExitCoverOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "EventOfflineRecoveryOperation", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        EventOfflineRecoveryOperationResponse EventOfflineRecoveryOperation(EventOfflineRecoveryOperationRequest request);

        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action = "EventOfflineRecoveryOperation", ReplyAction = "*")]
        System.Threading.Tasks.Task<EventOfflineRecoveryOperationResponse> EventOfflineRecoveryOperationAsync(EventOfflineRecoveryOperationRequest request);

        // Set Exchange Rate Operation
        [System.ServiceModel.OperationContractAttribute(Action="SetExchangeRateOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SetExchangeRateOperationResponse SetExchangeRateOperation(SetExchangeRateOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="SetExchangeRateOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<SetExchangeRateOperationResponse> SetExchangeRateOperationAsync(SetExchangeRateOperationRequest request);

        // Rollback Operation
        [System.ServiceModel.OperationContractAttribute(Action="RollbackOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RollbackOperationResponse RollbackOperation(RollbackOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="RollbackOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<RollbackOperationResponse> RollbackOperationAsync(RollbackOperationRequest request);

        // Update Setting File Operation
        [System.ServiceModel.OperationContractAttribute(Action="UpdateSettingFileOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UpdateSettingFileOperationResponse UpdateSettingFileOperation(UpdateSettingFileOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="UpdateSettingFileOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateSettingFileOperationResponse> UpdateSettingFileOperationAsync(UpdateSettingFileOperationRequest request);

        // Set Restriction Operation
        [System.ServiceModel.OperationContractAttribute(Action="SetRestrictionOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SetRestrictionOperationResponse SetRestrictionOperation(SetRestrictionOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="SetRestrictionOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<SetRestrictionOperationResponse> SetRestrictionOperationAsync(SetRestrictionOperationRequest request);

        // Get Last Response Operation
        [System.ServiceModel.OperationContractAttribute(Action="GetLastResponseOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLastResponseOperationResponse GetLastResponseOperation(GetLastResponseOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="GetLastResponseOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<GetLastResponseOperationResponse> GetLastResponseOperationAsync(GetLastResponseOperationRequest request);

        // RAS Special API Operation
        [System.ServiceModel.OperationContractAttribute(Action="RASSpecialAPIOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        RASSpecialAPIOperationResponse RASSpecialAPIOperation(RASSpecialAPIOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="RASSpecialAPIOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<RASSpecialAPIOperationResponse> RASSpecialAPIOperationAsync(RASSpecialAPIOperationRequest request);
        
        // Update Device Cassette Setting Operation
        [System.ServiceModel.OperationContractAttribute(Action="UpdateDeviceCassetteSettingOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UpdateDeviceCassetteSettingResponse UpdateDeviceCassetteSettingOperation(UpdateDeviceCassetteSettingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="UpdateDeviceCassetteSettingOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateDeviceCassetteSettingResponse> UpdateDeviceCassetteSettingOperationAsync(UpdateDeviceCassetteSettingRequest request);

        // Start Sealing Operation
        [System.ServiceModel.OperationContractAttribute(Action="StartSealingOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        StartSealingOperationResponse StartSealingOperation(StartSealingOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="StartSealingOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<StartSealingOperationResponse> StartSealingOperationAsync(StartSealingOperationRequest request);
        
        // Update Check Operation
        [System.ServiceModel.OperationContractAttribute(Action="UpdateCheckOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UpdateCheckOperationResponse UpdateCheckOperation(UpdateCheckOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="UpdateCheckOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateCheckOperationResponse> UpdateCheckOperationAsync(UpdateCheckOperationRequest request);

        // Auto Reboot Change Operation
        [System.ServiceModel.OperationContractAttribute(Action="AutoRebootChangeOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AutoRebootChangeOperationResponse AutoRebootChangeOperation(AutoRebootChangeOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="AutoRebootChangeOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<AutoRebootChangeOperationResponse> AutoRebootChangeOperationAsync(AutoRebootChangeOperationRequest request);

        // Language Change Operation
        [System.ServiceModel.OperationContractAttribute(Action="LanguageChangeOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LanguageChangeOperationResponse LanguageChangeOperation(LanguageChangeOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="LanguageChangeOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<LanguageChangeOperationResponse> LanguageChangeOperationAsync(LanguageChangeOperationRequest request);

        // Get Setting File Operation
        [System.ServiceModel.OperationContractAttribute(Action="GetSettingFileOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSettingFileOperationResponse GetSettingFileOperation(GetSettingFileOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="GetSettingFileOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSettingFileOperationResponse> GetSettingFileOperationAsync(GetSettingFileOperationRequest request);

        // User Setting Operation
        [System.ServiceModel.OperationContractAttribute(Action="UserSettingOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        UserSettingOperationResponse UserSettingOperation(UserSettingOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="UserSettingOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<UserSettingOperationResponse> UserSettingOperationAsync(UserSettingOperationRequest request);

        // Set Safety Bag ID Operation
        [System.ServiceModel.OperationContractAttribute(Action="SetSafetyBagIDOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SetSafetyBagIDOperationResponse SetSafetyBagIDOperation(SetSafetyBagIDOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="SetSafetyBagIDOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<SetSafetyBagIDOperationResponse> SetSafetyBagIDOperationAsync(SetSafetyBagIDOperationRequest request);

        // Check Safety Bag ID Operation
        [System.ServiceModel.OperationContractAttribute(Action="CheckSafetyBagIDOperation", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        CheckSafetyBagIDOperationResponse CheckSafetyBagIDOperation(CheckSafetyBagIDOperationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="CheckSafetyBagIDOperation", ReplyAction="*")]
        System.Threading.Tasks.Task<CheckSafetyBagIDOperationResponse> CheckSafetyBagIDOperationAsync(CheckSafetyBagIDOperationRequest request);
    }
}
