using JalbeNo;
using Microsoft.Extensions.Logging;
using PrideVia.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace PrideVia.Solneren
{
    /// <summary>
    /// The recycler's SOAP client: logs in with the stored user to {protocol}://{host}/bruebox, then polls the status
    /// and the inventory and raises them as events until the connection drops. Each call runs the synchronous
    /// operation on the thread pool (Mono cannot run the contract's Task operations).
    /// </summary>
    public class SolnerenClient
    {
        public const string ServicePath = "/bruebox";
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);
        // Notes cassette and COFT: what a collect stored, not dispensable.
        private static readonly string[] CollectionUnits = { "4056", "4057", "4058", "4059", "4060", "4084" };

        private readonly ILogger<SolnerenClient> _logger;
        private ChannelFactory<BrueBoxPortType> _factory;
        private string _sessionId;
        private int _seqNo;
        private string _romVersion = "", _rbwModel = "", _rcwModel = "";
        private CancellationTokenSource _polling;

        public event EventHandler<StatusModel> OnStatusUpdated;
        public event EventHandler<InventoryModel> OnInventoryUpdated;
        public event EventHandler<ErrorModel> OnError;
        public event EventHandler OnConnectionLost;

        public bool IsLoggedIn { get; private set; }

        public SolnerenClient(ILogger<SolnerenClient> logger)
        {
            _logger = logger;
        }

        public void Login()
        {
            LoginAsync().ContinueWith(task =>
                OnError?.Invoke(this, new ErrorModel("", task.Exception.GetBaseException().Message)), TaskContinuationOptions.OnlyOnFaulted);
        }

        public async Task LoginAsync()
        {
            Abort();
            var binding = new BasicHttpBinding(App.Default.protocol == "https" ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None)
            {
                // A change waits for the customer's cash.
                SendTimeout = TimeSpan.FromMinutes(10),
                ReceiveTimeout = TimeSpan.FromMinutes(10),
                MaxReceivedMessageSize = 4 * 1024 * 1024,
            };
            _factory = new ChannelFactory<BrueBoxPortType>(binding, new EndpointAddress($"{App.Default.protocol}://{App.Default.host}{ServicePath}"));
            _logger.LogInformation("Logging in to {host} as {user}", App.Default.host, App.Default.username);
            var login = await Call(port => port.LoginUserOperation(new LoginUserOperationRequest
            {
                LoginUserRequest = Request(new LoginUserRequestType { User = App.Default.username, UserPwd = App.Default.password })
            })).ConfigureAwait(false);
            if (login.LoginUserResponse.result != "0")
            {
                OnError?.Invoke(this, new ErrorModel(login.LoginUserResponse.result, SolnerenStatusCodes.GetTranslatedResultStatus(login.LoginUserResponse.result)));
                return;
            }
            _sessionId = login.LoginUserResponse.SessionID;
            var version = (await Call(port => port.RomVersionOperation(new RomVersionOperationRequest { RomVersionRequest = Request(new RequestType()) })).ConfigureAwait(false)).RomVersionResponse;
            _romVersion = version.RomVersion ?? "";
            _rbwModel = version.DevVersion?.FirstOrDefault(d => d.devid == "1")?.model ?? "";
            _rcwModel = version.DevVersion?.FirstOrDefault(d => d.devid == "2")?.model ?? "";
            IsLoggedIn = true;
            _polling = new CancellationTokenSource();
            _ = Task.Run(() => Poll(_polling.Token));
        }

        /// <summary>Logs out and stops polling.</summary>
        public async Task CleanupAsync()
        {
            var wasLoggedIn = IsLoggedIn;
            _polling?.Cancel();
            if (wasLoggedIn)
            {
                try
                {
                    await Call(port => port.LogoutUserOperation(new LogioutUserOperationRequest
                    {
                        LogoutUserRequest = Request(new LogoutUserRequestType { User = App.Default.username })
                    })).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Logout failed");
                }
            }
            Abort();
        }

        public void Abort()
        {
            _polling?.Cancel();
            IsLoggedIn = false;
            _factory?.Abort();
            _factory = null;
        }

        /// <summary>
        /// Raises the status and the inventory until stopped. A status the device refuses (the session expired or was
        /// taken) is shown once and, like a dropped connection, ends the session.
        /// </summary>
        private async Task Poll(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    var status = (await GetStatus().ConfigureAwait(false)).StatusResponse;
                    if (status.result != "0")
                    {
                        OnError?.Invoke(this, new ErrorModel(status.result, SolnerenStatusCodes.GetTranslatedResultStatus(status.result)));
                        break;
                    }
                    OnStatusUpdated?.Invoke(this, ToStatus(status));
                    var inventory = (await GetInventory().ConfigureAwait(false)).InventoryResponse;
                    if (inventory.result == "0")
                    {
                        OnInventoryUpdated?.Invoke(this, ToInventory(inventory));
                    }
                    await Task.Delay(PollInterval).ConfigureAwait(false);
                }
            }
            catch (Exception ex) when (!token.IsCancellationRequested)
            {
                _logger.LogError(ex, "Connection lost");
            }
            if (token.IsCancellationRequested) return;
            IsLoggedIn = false;
            OnConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        private StatusModel ToStatus(StatusResponseType status)
        {
            string Device(string devid) => SolnerenStatusCodes.GetTranslatedDeviceState(status.Status?.DevStatus?.FirstOrDefault(d => d.devid == devid)?.st);
            var counted = Denominations(status.Cash?.Denomination);
            var model = new StatusModel(_romVersion, _rbwModel, _rcwModel, SolnerenStatusCodes.GetTranslatedFCCState(status.Status?.Code),
                Device("2"), Device("1"), counted, counted.Sum(d => d.Value * d.Count));
#if NET
            // 004's status model (the WPF build) also carries the raw state and each unit's condition.
            string State(string devid) => status.Status?.DevStatus?.FirstOrDefault(d => d.devid == devid)?.st;
            model.FccCode = status.Status?.Code ?? "";
            model.FccCondition = SolnerenStatusCodes.GetFCCCondition(status.Status?.Code);
            model.NotesCondition = SolnerenStatusCodes.GetDeviceCondition(State("1"));
            model.CoinsCondition = SolnerenStatusCodes.GetDeviceCondition(State("2"));
#endif
            return model;
        }

        private static InventoryModel ToInventory(InventoryResponseType inventory)
        {
            var units = (inventory.CashUnits ?? new CashUnitsType[0]).SelectMany(u => u.CashUnit ?? new CashUnitType[0]).ToList();
            var all = Denominations(units.SelectMany(u => u.Denomination ?? new DenominationType[0]));
            var dispensable = Denominations(units.Where(u => !CollectionUnits.Contains(u.unitno)).SelectMany(u => u.Denomination ?? new DenominationType[0]));
            var collected = Denominations(units.Where(u => CollectionUnits.Contains(u.unitno)).SelectMany(u => u.Denomination ?? new DenominationType[0]));
            var model = new InventoryModel(all, dispensable, collected, all.Sum(d => d.Value * d.Count),
                dispensable.Sum(d => d.Value * d.Count), collected.Sum(d => d.Value * d.Count));
#if NET
            model.CashUnitsReported = units.Count > 0;
#endif
            return model;
        }

        /// <summary>The euro denominations, one entry per value with the pieces added up.</summary>
        private static List<DenominationModel> Denominations(IEnumerable<DenominationType> denominations)
        {
            return (denominations ?? new DenominationType[0]).Where(d => d.cc == "EUR")
                .GroupBy(d => int.Parse(d.fv))
                .Select(g => new DenominationModel(g.Key, g.Sum(d => int.Parse(d.Piece ?? "0")), int.Parse(g.First().Status ?? "0")))
                .OrderBy(d => d.Value).ToList();
        }

        private T Request<T>(T request) where T : RequestType
        {
            request.Id = App.Default.username;
            request.SeqNo = Interlocked.Increment(ref _seqNo).ToString();
            request.SessionID = _sessionId;
            return request;
        }

        private static OptionRequestType Option(int type) => new OptionRequestType { Option = new OptionType { type = type.ToString() } };

        private static CashType Cash(DenominationType[] denominations) => new CashType { type = "2", Denomination = denominations };

        private Task<T> Call<T>(Func<BrueBoxPortType, T> operation)
        {
            var factory = _factory ?? throw new InvalidOperationException("Not connected");
            return Task.Run(() =>
            {
                var port = factory.CreateChannel();
                try
                {
                    var result = operation(port);
                    ((IClientChannel)port).Close();
                    return result;
                }
                catch
                {
                    ((IClientChannel)port).Abort();
                    throw;
                }
            });
        }

        public Task<GetStatusResponse> GetStatus() =>
            Call(port => port.GetStatus(new GetStatusRequest { StatusRequest = Request(Option(0)) }));

        public Task<InventoryOperationResponse> GetInventory() =>
            Call(port => port.InventoryOperation(new InventoryOperationRequest { InventoryRequest = Request(Option(0)) }));

        public Task<ResetOperationResponse> Reset() =>
            Call(port => port.ResetOperation(new ResetOperationRequest { ResetRequest = Request(new RequestType()) }));

        /// <summary>0 shuts the controller down, 1 restarts it.</summary>
        public Task<PowerControlResponse> PowerControl(int option) =>
            Call(port => port.PowerControlOperation(new PowerControlRequest { PowerControlRequest1 = Request(Option(option)) }));

        /// <summary>Pieces of one euro value as the device takes them: notes (500 cents and up) on device 1, coins on 2.</summary>
        public static DenominationType EuroPieces(int valueCents, int pieces) =>
            new DenominationType { cc = "EUR", fv = valueCents.ToString(), Piece = pieces.ToString(), devid = valueCents >= 500 ? "1" : "2", Status = "0" };

        public Task<CashoutOperationResponse> CashOut(int value, int pieces) => CashOut(new[] { EuroPieces(value, pieces) });

        public Task<CashoutOperationResponse> CashOut(DenominationType[] denominations) =>
            Call(port => port.CashoutOperation(new CashoutOperationRequest { CashoutRequest = Request(new CashoutRequestType { Cash = Cash(denominations) }) }));

        /// <summary>
        /// Moves the given denominations (all that is dispensable when none) out of the recycling units: destination 1
        /// puts notes in the cassette and coins in the COFT, 3 pays everything out at the exit.
        /// </summary>
        public Task<CollectOperationResponse> Collect(int destination, int mix, int partial, DenominationType[] denominations) =>
            Call(port => port.CollectOperation(new CollectOperationRequest
            {
                CollectRequest = Request(new CollectRequestType
                {
                    Option = new OptionType { type = destination.ToString() },
                    Mix = new OptionType { type = mix.ToString() },
                    Partial = new OptionType { type = partial.ToString() },
                    Cash = Cash(denominations),
                })
            }));

        /// <summary>An RCW-50's coins leave through its COFT: a collect to destination 2 makes the machine release it.</summary>
        public Task<CollectOperationResponse> UnlockRCW50() => Collect(2, 0, 0, new DenominationType[0]);

        public Task<UnLockUnitOperationResponse> UnlockUnit(int unit) =>
            Call(port => port.UnLockUnitOperation(new UnLockUnitOperationRequest { UnLockUnitRequest = Request(Option(unit)) }));

        public Task<LockUnitOperationResponse> LockUnit(int unit) =>
            Call(port => port.LockUnitOperation(new LockUnitOperationRequest { LockUnitRequest = Request(Option(unit)) }));

        public Task<StartCashinOperationResponse> StartCashIn() =>
            Call(port => port.StartCashinOperation(new StartCashinOperationRequest { StartCashinRequest = Request(new RequestType()) }));

        public Task<EndCashinOperationResponse> EndCashIn() =>
            Call(port => port.EndCashinOperation(new EndCashinOperationRequest { EndCashinRequest = Request(new RequestType()) }));

        public Task<CashinCancelOperationResponse> CancelCashIn() =>
            Call(port => port.CashinCancelOperation(new CashinCancelOperationRequest { CashinCancelRequest = Request(new RequestType()) }));

        /// <summary>A positive amount (cents) is a sale the customer pays in, with change; a negative one is paid out.</summary>
        public Task<ChangeOperationResponse> Change(int amountCents) =>
            Call(port => port.ChangeOperation(new ChangeOperationRequest { ChangeRequest = Request(new ChangeRequestType { Amount = amountCents.ToString() }) }));

        public Task<ChangeCancelOperationResponse> ChangeCancel() =>
            Call(port => port.ChangeCancelOperation(new ChangeCancelOperationRequest { ChangeCancelRequest = Request(new RequestType()) }));

        public Task<StartReplenishmentFromEntranceOperationResponse> StartReplenishmentFromEntrance() =>
            Call(port => port.StartReplenishmentFromEntranceOperation(new StartReplenishmentFromEntranceOperationRequest { StartReplenishmentFromEntranceRequest = Request(new RequestType()) }));

        public Task<EndReplenishmentFromEntranceOperationResponse> EndReplenishmentFromEntrance() =>
            Call(port => port.EndReplenishmentFromEntranceOperation(new EndReplenishmentFromEntranceOperationRequest { EndReplenishmentFromEntranceRequest = Request(new RequestType()) }));

        public Task<ReplenishmentFromEntranceCancelOperationResponse> CancelReplenishmentFromEntrance() =>
            Call(port => port.ReplenishmentFromEntranceCancelOperation(new ReplenishmentFromEntranceCancelOperationRequest { ReplenishmentFromEntranceCancelRequest = Request(new RequestType()) }));

        /// <summary>0 both cassettes, 1 bills, 2 coins.</summary>
        public Task<StartReplenishmentFromCassetteOperationResponse> StartReplenishmentFromCassette(int mode) =>
            Call(port => port.StartReplenishmentFromCassetteOperation(new StartReplenishmentFromCassetteOperationRequest { StartReplenishmentFromCassetteRequest = Request(Option(mode)) }));

        public Task<EndReplenishmentFromCassetteOperationResponse> EndReplenishmentFromCassette() =>
            Call(port => port.EndReplenishmentFromCassetteOperation(new EndReplenishmentFromCassetteOperationRequest { EndReplenishmentFromCassetteRequest = Request(new RequestType()) }));
    }
}
