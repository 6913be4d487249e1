// The device protocol's data types and the message contracts that BrueBoxPortType names. The device's own schema is
// not in the repository: these are written from their callers (SolnerenClient and the forms), with the members they
// use; the messages of operations nothing calls have no body. Elements are qualified with the schema namespace, the
// body members carry it on [XmlElement] too, since Mono ignores MessageBodyMember.Namespace on unwrapped messages.
namespace JalbeNo {
    using System.ServiceModel;
    using System.Xml.Serialization;

    internal static class BrueBox { public const string Ns = "http://www.solneren.co.jp/bruebox.xsd"; }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class DenominationType {
        public string Piece;
        public string Status;
        [XmlAttribute] public string cc;
        [XmlAttribute] public string fv;
        [XmlAttribute] public string devid;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CashType {
        [XmlElement("Denomination")] public DenominationType[] Denomination;
        [XmlAttribute] public string type;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CashUnitType {
        [XmlElement("Denomination")] public DenominationType[] Denomination;
        [XmlAttribute] public string unitno;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CashUnitsType {
        [XmlElement("CashUnit")] public CashUnitType[] CashUnit;
        [XmlAttribute] public string devid;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class OptionType {
        [XmlAttribute] public string type;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class DevStatusType {
        [XmlAttribute] public string devid;
        [XmlAttribute] public string st;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class StatusType {
        public string Code;
        [XmlElement("DevStatus")] public DevStatusType[] DevStatus;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class DevVersionType {
        [XmlAttribute] public string devid;
        [XmlAttribute] public string model;
        [XmlText] public string Value;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class RequestType {
        public string Id;
        public string SeqNo;
        public string SessionID;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class OptionRequestType : RequestType {
        public OptionType Option;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class LoginUserRequestType : RequestType {
        public string User;
        public string UserPwd;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class LogoutUserRequestType : RequestType {
        public string User;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class ChangeRequestType : RequestType {
        public string Amount;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CashoutRequestType : RequestType {
        public CashType Cash;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CollectRequestType : RequestType {
        public OptionType Option;
        public OptionType Mix;
        public OptionType Partial;
        public CashType Cash;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class ResponseType {
        public string Id;
        public string SeqNo;
        [XmlAttribute] public string result;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class LoginUserResponseType : ResponseType {
        public string SessionID;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class StatusResponseType : ResponseType {
        public StatusType Status;
        public CashType Cash;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class RomVersionResponseType : ResponseType {
        public string RomVersion;
        [XmlElement("DevVersion")] public DevVersionType[] DevVersion;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class InventoryResponseType : ResponseType {
        [XmlElement("CashUnits")] public CashUnitsType[] CashUnits;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CashResponseType : ResponseType {
        public CashType Cash;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class CashListResponseType : ResponseType {
        [XmlElement("Cash")] public CashType[] Cash;
    }

    [XmlType(Namespace = BrueBox.Ns)]
    public partial class ChangeResponseType : CashListResponseType {
        public string Amount;
    }

    [MessageContract(IsWrapped = false)]
    public partial class OccupyOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class OccupyOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class ReleaseOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class ReleaseOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class GetStatusRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public OptionRequestType StatusRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class GetStatusResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public StatusResponseType StatusResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class OpenOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class OpenOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class CloseOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class CloseOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class ChangeOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ChangeRequestType ChangeRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ChangeOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ChangeResponseType ChangeResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ChangeCancelOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType ChangeCancelRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ChangeCancelOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType ChangeCancelResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class StartCashinOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType StartCashinRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class StartCashinOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType StartCashinResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class EndCashinOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType EndCashinRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class EndCashinOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashResponseType EndCashinResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CashinCancelOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType CashinCancelRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CashinCancelOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashListResponseType CashinCancelResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CashoutOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashoutRequestType CashoutRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CashoutOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashResponseType CashoutResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CashoutATMOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class CashoutATMOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class InventoryOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public OptionRequestType InventoryRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class InventoryOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public InventoryResponseType InventoryResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ResetOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType ResetRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ResetOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType ResetResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CollectOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CollectRequestType CollectRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CollectOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashListResponseType CollectResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class CounterClearOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class CounterClearOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class RegisterEventOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class RegisterEventOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class UnRegisterEventOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class UnRegisterEventOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class EventNotificationStatusOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class EventNotificationStatusOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class LoginUserOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public LoginUserRequestType LoginUserRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class LoginUserOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public LoginUserResponseType LoginUserResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class LogioutUserOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public LogoutUserRequestType LogoutUserRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class LogoutUserOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType LogoutUserResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class RomVersionOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType RomVersionRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class RomVersionOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RomVersionResponseType RomVersionResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class StartDownloadOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class StartDownloadOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class StartLogreadOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class StartLogreadOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateManualDepositTotalOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateManualDepositTotalOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class RefreshSalesTotalOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class RefreshSalesTotalOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class ReturnCashRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class ReturnCashResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class EnableDenomRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class EnableDenomResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class DisableDenomRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class DisableDenomResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class PowerControlRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Name = "PowerControlRequest", Order = 0)]
        [XmlElement("PowerControlRequest", Namespace = BrueBox.Ns)]
        public OptionRequestType PowerControlRequest1;
    }

    [MessageContract(IsWrapped = false)]
    public partial class PowerControlResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Name = "PowerControlResponse", Order = 0)]
        [XmlElement("PowerControlResponse", Namespace = BrueBox.Ns)]
        public ResponseType PowerControlResponse1;
    }

    [MessageContract(IsWrapped = false)]
    public partial class AdjustTimeRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class AdjustTimeResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class StartReplenishmentFromEntranceOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType StartReplenishmentFromEntranceRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class StartReplenishmentFromEntranceOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType StartReplenishmentFromEntranceResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class EndReplenishmentFromEntranceOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType EndReplenishmentFromEntranceRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class EndReplenishmentFromEntranceOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashResponseType EndReplenishmentFromEntranceResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ReplenishmentFromEntranceCancelOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType ReplenishmentFromEntranceCancelRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class ReplenishmentFromEntranceCancelOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashListResponseType ReplenishmentFromEntranceCancelResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class StartReplenishmentFromCassetteOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public OptionRequestType StartReplenishmentFromCassetteRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class StartReplenishmentFromCassetteOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType StartReplenishmentFromCassetteResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class EndReplenishmentFromCassetteOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public RequestType EndReplenishmentFromCassetteRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class EndReplenishmentFromCassetteOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public CashResponseType EndReplenishmentFromCassetteResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class LockUnitOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public OptionRequestType LockUnitRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class LockUnitOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType LockUnitResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class UnLockUnitOperationRequest {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public OptionRequestType UnLockUnitRequest;
    }

    [MessageContract(IsWrapped = false)]
    public partial class UnLockUnitOperationResponse {
        [MessageBodyMember(Namespace = BrueBox.Ns, Order = 0)]
        [XmlElement(Namespace = BrueBox.Ns)]
        public ResponseType UnLockUnitResponse;
    }

    [MessageContract(IsWrapped = false)]
    public partial class OpenExitCoverOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class OpenExitCoverOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class CloseExitCoverOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class CloseExitCoverOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class EventOfflineRecoveryOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class EventOfflineRecoveryOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class SetExchangeRateOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class SetExchangeRateOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class RollbackOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class RollbackOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateSettingFileOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateSettingFileOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class SetRestrictionOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class SetRestrictionOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class GetLastResponseOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class GetLastResponseOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class RASSpecialAPIOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class RASSpecialAPIOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateDeviceCassetteSettingRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateDeviceCassetteSettingResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class StartSealingOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class StartSealingOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateCheckOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class UpdateCheckOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class AutoRebootChangeOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class AutoRebootChangeOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class LanguageChangeOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class LanguageChangeOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class GetSettingFileOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class GetSettingFileOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class UserSettingOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class UserSettingOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class SetSafetyBagIDOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class SetSafetyBagIDOperationResponse { }

    [MessageContract(IsWrapped = false)]
    public partial class CheckSafetyBagIDOperationRequest { }

    [MessageContract(IsWrapped = false)]
    public partial class CheckSafetyBagIDOperationResponse { }
}
