/*
 * Turns a payment-terminal request into a concrete terminal driver and runs terminal operations on
 * it, reporting progress through one shared ITPAState. Initialize is the central path. When the
 * request has no TPAConfigs, it first rebuilds the request from the settings stored for its Posto.
 * It then parses the model name, checks it against an allow-list from configuration, validates the
 * configs and constructs the matching driver class. Purchase, refund, period, mode and
 * last-transaction operations mark the state received, queue their work on BackgroundWorkerQueue
 * and return, so callers follow the outcome through GetMyState; query, pairing and cancel
 * operations run inline and turn failures into false or an error object.
 */
using System.Runtime.CompilerServices;
using Bravanor.Commons;
using Microsoft.Extensions.Configuration;
using Serilog;
using System.Text.Json;
using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;
using Bravanor.Ports.Service;
using Bravanor.TPAs.Ingenico;
using Bravanor.TPAs.Verifone;
using Bravanor.TPAs.MyPos;
using Bravanor.TPAs.VivaWallet;
using Bravanor.TPAs.Paybyrd;
using Bravanor.TPAs.Paytef;
using Bravanor.TPAs.MBConnect;
using Bravanor.TPAs.Comercia;
using Bravanor.TPAs.PaymentSense;
using Bravanor.TPAs.SaltPay;
using Bravanor.TPAs.SumUp;
using Bravanor.TPAs.Revolut;
using Bravanor.WorkerService;

namespace Bravanor.Adapters.TPAs
{
    /// <summary>
    /// One instance holds one ITPAState and one _tpaModel, and every operation here reads or writes
    /// them, so operations running on the same instance share both.
    /// </summary>
    public class ZSTPAService : IZSTPAService
    {
        /// <summary>
        /// Case-insensitive prefix of a P630 DeviceIP that routes it to the simulator; it is
        /// stripped before the rest is read as host[:port][/path].
        /// </summary>
        private const string P630_SIMULATOR_PREFIX = "emulator-";
        /// <summary>
        /// Port appended when a simulator address names a host without one, so "emulator-host" ends
        /// up on port 5005.
        /// </summary>
        private const int P630_SIMULATOR_DEFAULT_PORT = 5005;
        private readonly ILogger _logger;
        /// <summary>
        /// Source of the per-Posto settings, used only when a request arrives without TPAConfigs.
        /// </summary>
        private readonly IZSSettingsService _configService;
        /// <summary>
        /// Supplies Loja and Serial for the Paybyrd, EvraRa, SumUp and Revolut requests built from
        /// stored settings.
        /// </summary>
        private readonly IZSVersaoService _versaoService;
        /// <summary>
        /// Read here only for the TPA allow-list.
        /// </summary>
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Progress sink passed to the drivers built by the Execute methods; Received, Processing
        /// and Failure are called on it here, and GetMyState() looks up responses by its Id.
        /// </summary>
        private ITPAState _state;
        /// <summary>
        /// Runs the queued operations after their Execute method has already returned to the
        /// caller.
        /// </summary>
        private readonly BackgroundWorkerQueue _backgroundWorkerQueue;
        /// <summary>
        /// Model of the most recent request on this instance. ValidateRequestByConfig sets it, and
        /// Initialize sets it again. RemoveDevice, PairDevice, GetDevices and GetLocations read it
        /// afterwards to choose the model-specific call, so it is only meaningful right after
        /// Initialize on the same instance.
        /// </summary>
        private TPAModelEnum _tpaModel;

        /// <summary>
        /// Dependencies are stored unchanged; none are checked for null here.
        /// </summary>
        public ZSTPAService(
            ITPAState state,
            BackgroundWorkerQueue backgroundWorkerQueue,
            ILogger logger,
            IZSSettingsService configService,
            IZSVersaoService versaoService,
            IConfiguration configuration)
        {
            _state = state;
            _backgroundWorkerQueue = backgroundWorkerQueue;
            _logger = logger;
            _configService = configService;
            _versaoService = versaoService;
            _configuration = configuration;
        }
        
        /// <summary>
        /// Returns the entry in TPAResponseTransaction.Responses whose Id equals this instance's
        /// state Id, or null when none is there; this is how callers see the result of a queued
        /// Execute method.
        /// </summary>
        public TPAResponse GetMyState()
        {
            return TPAResponseTransaction.Responses
                .FirstOrDefault(s => s.Id == _state.Id);
        }
        
        /// <summary>
        /// Same lookup for an arbitrary id, so a caller can read another state's result; an unknown
        /// id gives null.
        /// </summary>
        public TPAResponse GetMyState(string id)
        {
            return TPAResponseTransaction.Responses
                .FirstOrDefault(s => s.Id == id);
        }
        
        /// <summary>
        /// Order matters: ValidateRequestByConfig may replace request with one built from stored
        /// settings, so the model name is parsed only afterwards, from the possibly rebuilt
        /// request.
        /// </summary>
        public ITPA Initialize(TPARequest request, ITPAState state)
        {
            // A false result means the configs were absent and the stored model number matched no
            // case, so no request could be built.
            if (!ValidateRequestByConfig(request, out request))
                throw new EZSTPAModelException();

            if (request == null) throw new ArgumentException("Request is null");

            // Parsing ignores case, so "Revolut" and "revolut" both select TPAModelEnum.revolut;
            // an unknown name throws EZSTPAModelException.
            if (!Enum.TryParse<TPAModelEnum>(request.Model, true, out var modelEnum))
                throw new EZSTPAModelException();

            // Kept so later calls on this instance can branch on the model without parsing again.
            _tpaModel = modelEnum;

            // Runs before any driver is constructed, so a model that is not allowed gets
            // EZSTPAModelNotAllowedException without a driver being built.
            VerifyAndAllowDevicesFromConfig(modelEnum);

            // The configs must be readable as the model's request type. Models with no branch in
            // ValidateTPARequest, such as mypos_zone, fail here with ArgumentException.
            if (!ValidateTPARequest(request, modelEnum))
                throw new ArgumentException("TPA data is null");

            // Each branch converts TPAConfigs with the matching request type's ToJson and passes
            // the result, with the given state, to that model's driver class.
            switch (modelEnum)
            {
                case TPAModelEnum.ingenico_zone:
                    // Settings stored as a serial port (model 2) drive the serial terminal.
                    if (request.TPAConfigs is TPARequestBaseCOM ingenicoCOM)
                        return new TPAIngenico(ingenicoCOM, state);
                    // Any other configs form, such as the Ingenico request type supplied by the
                    // caller, goes to the TCP driver.
                    return new TPAIngenicoTCP(TPARequestIngenico.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.verifone_vx:
                    return new TPAVerifoneVX(TPARequestBaseCOM.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.verifone_p400:
                    return new TPAVerifoneP400(TPARequestBaseCOM.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.verifone_p630:
                    // A plain address, with no prefix and no http scheme, makes
                    // GetP630SimulatorUrl return null and selects the real driver. A malformed
                    // simulator address throws ArgumentException instead of falling back.
                    var p630Request = TPARequestVerifoneP630.ToJson(request.TPAConfigs);
                    // An address "emulator-host[:port]" (or an http URL) selects the P630 simulator.
                    var simulatorUrl = GetP630SimulatorUrl(p630Request?.DeviceIP);
                    if (simulatorUrl != null)
                        return new TPAVerifoneP630Simulator(p630Request, state, simulatorUrl);
                    return new TPAVerifoneP630(p630Request, _state);
                case TPAModelEnum.mypos_lokal:
                    return new TPAMyPOS(TPARequestBaseCOM.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.vivawallet:
                    return new TPAVivaWallet(TPARequestVivaWallet.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.paybyrd:
                    return new TPAPaybyrd(TPARequestPaybyrd.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.paytef:
                    return new TPAPaytef(TPARequestPaytef.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.comercia:
                    return new TPAComercia(TPARequestComercia.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.paymentsense:
                    return new TPAPaymentSense(TPARequestPaymentSense.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.mb_connect:
                    return new TPAMBConnect(TPARequestMBConnect.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.vivawallet_evrara:
                    return new TPAVivaWalletEvraRa(TPARequestVivaWalletEvraRa.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.saltpay:
                    return new TPASaltPay(TPARequestSaltPay.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.sumup:
                    return new TPASumUp(TPARequestSumUp.ToJson(request.TPAConfigs), state);
                case TPAModelEnum.revolut:
                    return new TPARevolut(TPARequestRevolut.ToJson(request.TPAConfigs), state);
                
                default:
                    throw new EZSTPAModelException();
            }
        }

        /// <summary>
        /// Returns true with the request unchanged when it carries TPAConfigs. Otherwise it needs a
        /// positive Posto and swaps in the request rebuilt by LoadConfigFromDB, returning false
        /// when none could be built.
        /// </summary>
        private bool ValidateRequestByConfig(TPARequest request, out TPARequest newRequest)
        {
            newRequest = request;
            if (request == null)
            {
                throw new ArgumentNullException("Request is null");
            }
            // Sets _tpaModel early because LoadConfigFromDB reads it to override the stored model;
            // the parse result is not checked, so an unknown name leaves the enum's default value.
            Enum.TryParse<TPAModelEnum>(request.Model, true, out _tpaModel);
            
            if(request.TPAConfigs == null)
            {
                // Posto is nullable; null, zero and negative values are all rejected with
                // ArgumentOutOfRangeException before any settings lookup.
                if (request.Posto == null || request.Posto <= 0)
                {
                    throw new ArgumentOutOfRangeException("Invalid Posto");
                }
                newRequest = LoadConfigFromDB(request);
                // A null from LoadConfigFromDB becomes false, which Initialize reports as
                // EZSTPAModelException.
                return newRequest != null;
            }
            return true;
        }

        /// <summary>
        /// Maps a model to the integer used for it in the stored settings; saltpay and any unlisted
        /// value give null, so the stored number is kept.
        /// </summary>
        private static int? GetLegacyConfigModel(TPAModelEnum model) => model switch
        {
            TPAModelEnum.ingenico_zone => 2,
            TPAModelEnum.verifone_vx => 3,
            TPAModelEnum.mypos_lokal => 4,
            TPAModelEnum.mypos_zone => 5,
            TPAModelEnum.verifone_p400 => 6,
            TPAModelEnum.vivawallet => 7,
            TPAModelEnum.paybyrd => 8,
            TPAModelEnum.paytef => 9,
            TPAModelEnum.comercia => 10,
            TPAModelEnum.paymentsense => 11,
            TPAModelEnum.mb_connect => 12,
            TPAModelEnum.verifone_p630 => 13,
            TPAModelEnum.vivawallet_evrara => 14,
            TPAModelEnum.sumup => 15,
            TPAModelEnum.revolut => 16,
            _ => null
        };

        /// <summary>
        /// Builds a complete request from the settings stored for request.Posto. The base config is
        /// loaded first, and its model number picks which model-specific settings to load. Each
        /// branch then fills the matching TPAConfigs type and model name.
        /// </summary>
        private TPARequest LoadConfigFromDB(TPARequest request)
        {
            TPARequest newMod = null;
            var config= _configService.LoadConfigTPA(request.Posto.Value);

            // The model named in the request wins over the stored number. For example, Model
            // "sumup" with a stored Model of 7 becomes 15, so SumUp settings are loaded instead of
            // VivaWallet's.
            var legacyModel = GetLegacyConfigModel(_tpaModel);
            if (legacyModel.HasValue)
            {
                config.Model = legacyModel.Value;
            }
            
            // A stored number with no case below leaves newMod null, which the caller turns into
            // EZSTPAModelException.
            switch (config.Model)
            {
                // These numbers, including 5, which GetLegacyConfigModel gives mypos_zone, have no
                // stored-settings path and throw NotImplementedException.
                case 0:
                case 1:
                case 5:
                    throw new NotImplementedException();
                
                // The serial terminals share one settings shape: port, print mode and baud rate
                // from the base config. The object returned by the chained SetBaudRate call is
                // what becomes TPAConfigs.
                case 2:
                case 3:
                case 4:
                case 6:
                    newMod = new TPARequest
                    {
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestBaseCOM
                        {
                            PortNumber = config.Port,
                            PrintMode = config.PrintMode,
                        }.SetBaudRate(config.BaudRate)
                    };
                    // This inner switch only names the model; the numbers match those in
                    // GetLegacyConfigModel, so the rebuilt Model parses back to the same enum
                    // value in Initialize.
                    switch (config.Model)
                    {
                        case 2:
                            newMod.Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.ingenico_zone);
                            break;
                        case 3:
                            newMod.Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.verifone_vx);
                            break;
                        case 4:
                            newMod.Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.mypos_lokal);
                            break;
                        case 6:
                            newMod.Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.verifone_p400);
                            break;
                    }
                    break;
                
                // VivaWallet settings come from a separate per-Posto lookup; the language code is
                // fixed in code, not stored.
                case 7:
                    var configVivaWallet = _configService.LoadConfigVivaWallet(request.Posto.Value);
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.vivawallet),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestVivaWallet
                        {
                            ClientId = configVivaWallet.ClientId,
                            ClientSecret = configVivaWallet.ClientSecret,
                            DeviceIP = configVivaWallet.DeviceIP,
                            LanguageCode = "PT-pt",
                            SourceCode = configVivaWallet.SourceCode
                        }
                    };
                    break;
                
                // Paybyrd also needs Loja and SerNum from the version service, and NumPosto is the
                // Posto as text.
                case 8:
                    var configPaybyrd = _configService.LoadConfigPaybyrd(request.Posto.Value);
                    var configVersao = _versaoService.LoadVersao();
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.paybyrd),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestPaybyrd
                        {
                            ApiKey = configPaybyrd.ApiKey,
                            Loja = configVersao.Loja.ToString(),
                            NumPosto = request.Posto.ToString(),
                            SerNum = configVersao.Serial,
                            TerminalSerialNumber = configPaybyrd.DeviceSerialNumber
                        }
                    };
                    break;
                
                // Paytef's stored Ip becomes DeviceIP.
                case 9:
                    var configPaytef = _configService.LoadConfigPaytef(request.Posto.Value);
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.paytef),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestPaytef
                        {
                            DeviceIP = configPaytef.Ip,
                            LanguageCode = "PT-pt",
                        }
                    };
                    break;
                
                // Comercia's stored Ip is used as its ApiUrl.
                case 10:
                    var configComercia = _configService.LoadConfigComercia(request.Posto.Value);
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.comercia),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestComercia
                        {
                            ApiUrl = configComercia.Ip,
                            LanguageCode = "PT-pt",
                        }
                    };
                    break;
                
                // PaymentSense settings map field by field, with the stored APIAdress becoming
                // ApiUrl and POSIdentifier becoming POSId.
                case 11:
                    var configPaymentSense = _configService.LoadConfigPaymentsense(request.Posto.Value);
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.paymentsense),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestPaymentSense
                        {
                            ApiKey = configPaymentSense.APIKey,
                            ApiUrl = configPaymentSense.APIAdress,
                            InstallerId = configPaymentSense.InstallerId,
                            LanguageCode = "PT-pt",
                            POSId = configPaymentSense.POSIdentifier,
                            TerminalId = configPaymentSense.TerminalId,
                        }
                    };
                    break;
                
                // MBConnect needs only the stored device address.
                case 12:
                    var configMBConnect = _configService.LoadConfigMBConnect(request.Posto.Value);
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.mb_connect),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestMBConnect
                        {
                            DeviceIP = configMBConnect.DeviceIp,
                        }
                    };
                    break;
                
                // Stored P630 settings carry only DeviceIP, so an "emulator-" prefix saved there
                // also selects the simulator in Initialize.
                case 13:
                    var configP630 = _configService.LoadConfigVerifoneP630(request.Posto.Value);
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.verifone_p630),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestVerifoneP630
                        {
                            LanguageCode = "Pt-pt",
                            DeviceIP = configP630.DeviceIp,
                        }
                    };
                    break;
                
                // EvraRa combines its per-Posto settings with Loja and SerNum from the version
                // service, and CashRegisterId takes the stored ClientId. The cast of Posto cannot
                // fail, because ValidateRequestByConfig already required a positive value.
                case 14:
                    var configVivaWalletEvraRa = _configService.LoadConfigVivaWalletEvraRa(request.Posto.Value);
                    var configVersao1 = _versaoService.LoadVersao();
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.vivawallet_evrara),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestVivaWalletEvraRa
                        {
                            ApiEnvironment = configVivaWalletEvraRa.ApiEnvironment,
                            ApiKey = configVivaWalletEvraRa.ApiKey,
                            ApiSecret = configVivaWalletEvraRa.ApiSecret,
                            CashRegisterId = configVivaWalletEvraRa.ClientId,
                            LanguageCode = "PT-pt",
                            MerchantId = configVivaWalletEvraRa.MerchantId,
                            SourceCode = configVivaWalletEvraRa.SourceCode,
                            TerminalSerialNumber = configVivaWalletEvraRa.TerminalSerialNumber,
                            Loja = configVersao1.Loja.ToString(),
                            SerNum = configVersao1.Serial,
                            Posto = (int)request.Posto,
                            ISVMode = configVivaWalletEvraRa.ISVMode
                        }
                    };
                    break;
                    
                // Values sent by the caller take precedence: Connect.DeviceId overrides the stored
                // pairing code, and Terminal overrides the stored serial number, so a caller can
                // address a terminal other than the stored one.
                case 15:
                    var configSumUp = _configService.LoadConfigSumUp(request.Posto.Value);
                    var configVersao3 = _versaoService.LoadVersao();
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.sumup),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestSumUp
                        {
                            ApiEnvironment = configSumUp.ApiEnvironment,
                            LanguageCode = "PT-pt",
                            MerchantId = configSumUp.MerchantId,
                            ParingCode = request.Connect?.DeviceId ?? configSumUp.ParingCode,
                            TerminalSerialNumber = request.Terminal ?? configSumUp.TerminalSerialNumber,
                            Loja = configVersao3.Loja.ToString(),
                            SerNum = configVersao3.Serial,
                            Posto = (int)request.Posto
                        }
                    };
                    break;
                
                // As with SumUp, request.Terminal replaces the stored TerminalId when it is set;
                // Sandbox is copied as stored.
                case 16:
                    var configRevolut = _configService.LoadConfigRevolut(request.Posto.Value);
                    var configVersao4 = _versaoService.LoadVersao();
                    newMod = new TPARequest
                    {
                        Model = TPAModelEnumHelper.GetTPAModelName(TPAModelEnum.revolut),
                        Posto = request.Posto,
                        TPAConfigs = new TPARequestRevolut
                        {
                            ApiKey = configRevolut.ApiKey,
                            LocationId = configRevolut.LocationId,
                            TerminalId = request.Terminal ?? configRevolut.TerminalId,
                            Sandbox = configRevolut.Sandbox,
                            Loja = configVersao4.Loja.ToString(),
                            SerNum = configVersao4.Serial,
                            Posto = (int)request.Posto,
                        }
                    };
                    break;
            }

            // Only Purchase and Refund are carried into the rebuilt request; Connect, Terminal and
            // LastTransaction are not copied, although the Execute methods still read them from
            // their own original request.
            if (newMod != null)
            {
                newMod.Purchase = request.Purchase;
                newMod.Refund = request.Refund;
            }
            
            return newMod;
        }

        /// <summary>
        /// Reads AppSettings:AllowedDevices:TPA as a string array. A missing or empty list allows
        /// every model except saltpay; a non-empty list allows only the models it names.
        /// </summary>
        private void VerifyAndAllowDevicesFromConfig(TPAModelEnum modelEnum)
        {
            var allowedDevices = _configuration.GetSection("AppSettings:AllowedDevices:TPA").Get<string[]?>();
            if(allowedDevices != null && allowedDevices.Any())
            {
                // Entries are parsed with Enum.Parse ignoring case, and the whole list is parsed
                // on each call, so an entry naming no model throws ArgumentException for every
                // model, not only for that one.
                var allowedModels = allowedDevices
                    .Select(d => Enum.Parse<TPAModelEnum>(d, true))
                    .ToList();
                if(!allowedModels.Contains(modelEnum))
                    throw new EZSTPAModelNotAllowedException();
            }
            // Checked after the list, so saltpay is rejected even when the list names it.
            if (modelEnum == TPAModelEnum.saltpay)
                throw new EZSTPAModelNotAllowedException();
        }

        /// <summary>
        /// Decides whether a P630 DeviceIP addresses the simulator and returns its base URL, or
        /// null for a real device. For example, "emulator-host" loses the prefix, has no ':' before
        /// its first '/', and gains port 5005 and the http scheme. "emulator-host:7000/api" keeps
        /// its port and path, and a bare "host" returns null.
        /// </summary>
        private string? GetP630SimulatorUrl(string deviceIp)
        {
            // A blank or missing address means a real device, so there is nothing to redirect.
            if (string.IsNullOrWhiteSpace(deviceIp))
                return null;

            var value = deviceIp.Trim();

            // Only a prefixed value or a full http/https address counts as a simulator address;
            // anything else is treated as a real device.
            if (value.StartsWith(P630_SIMULATOR_PREFIX, StringComparison.OrdinalIgnoreCase))
                value = value.Substring(P630_SIMULATOR_PREFIX.Length).Trim();
            else if (!IsHttpUrl(value))
                return null;

            if (!IsHttpUrl(value))
            {
                // Only the part before the first '/' is checked for ':', so a colon further along
                // the path is not taken as a port. An empty remainder, from the bare prefix, gets
                // no port and then fails the Uri check below.
                var needsPort = value.Length > 0 && !value.Split('/')[0].Contains(':');
                if (needsPort)
                    value = $"{value}:{P630_SIMULATOR_DEFAULT_PORT}";

                value = "http://" + value;
            }

            // A malformed simulator address throws rather than falling back to the real driver,
            // and the message repeats the address as given.
            if (!Uri.TryCreate(value, UriKind.Absolute, out var uri) || string.IsNullOrEmpty(uri.Host))
                throw new ArgumentException(
                    $"Endereço de simulador P630 inválido: {deviceIp}");

            // Uri.ToString adds '/' for an empty path; trimming it leaves the base URL without a
            // trailing slash.
            return uri.ToString().TrimEnd('/');
        }

        /// <summary>
        /// Case-insensitive scheme check; no other scheme is recognised.
        /// </summary>
        private static bool IsHttpUrl(string address)
        {
            return address.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   address.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks that TPAConfigs can be read as the model's request type. ingenico_zone accepts
        /// either the serial or the Ingenico form, matching the two drivers Initialize chooses
        /// between, and unlisted models return false.
        /// </summary>
        private bool ValidateTPARequest(TPARequest request, TPAModelEnum modelEnum)
        {
            return modelEnum switch
            {
                TPAModelEnum.ingenico_zone => TPARequestBaseCOM.ToJson(request.TPAConfigs) != null
                                              || TPARequestIngenico.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.verifone_vx or TPAModelEnum.verifone_p400 or TPAModelEnum.mypos_lokal =>
                    TPARequestBaseCOM.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.vivawallet => TPARequestVivaWallet.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.paybyrd => TPARequestPaybyrd.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.paytef => TPARequestPaytef.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.comercia => TPARequestComercia.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.paymentsense => TPARequestPaymentSense.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.verifone_p630 => TPARequestVerifoneP630.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.saltpay => TPARequestSaltPay.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.mb_connect => TPARequestMBConnect.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.vivawallet_evrara => TPARequestVivaWalletEvraRa.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.sumup => TPARequestSumUp.ToJson(request.TPAConfigs) != null,
                TPAModelEnum.revolut => TPARequestRevolut.ToJson(request.TPAConfigs) != null,
                _ => false
            };
        }
        
        /// <summary>
        /// Shared queued pattern: mark Received, pause 100 ms, queue the work item and return, so
        /// the returned Task completes without waiting for the terminal.
        /// </summary>
        public async Task ExecuteSupervisorModeAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            // Inside the work item, any failure, including those thrown by Initialize, goes to
            // _state.Failure with its message and is logged; the catch does not rethrow.
            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                const string action = "SupervisorMode";
                try
                {
                    // Processing is reported before Initialize, so a configuration error moves the
                    // state from Processing to Failure.
                    _state.Processing("Iniciando...");
                    var tpa = Initialize(tpaRequest, _state);
                    await tpa.SupervisorMode();
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }

        /// <summary>
        /// Same queued flow. Purchase is checked inside the work item, so a missing amount is
        /// reported through the state rather than thrown to the caller.
        /// </summary>
        public async Task ExecutePurchaseAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                const string action = "Purchase";
                try
                {
                    _state.Processing("Iniciando...");
                    if (tpaRequest.Purchase == null)
                        throw new EZSException(action + " request is null");
                    var tpa = Initialize(tpaRequest, _state);
                    // The amount in cents is read from the caller's request object, not from the
                    // one Initialize may have rebuilt.
                    await tpa.Purchase(tpaRequest.Purchase.Cents);
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }

        /// <summary>
        /// Same queued flow, passing Refund.Reference and Refund.ReturnAmountCents to the driver
        /// after checking that Refund is present.
        /// </summary>
        public async Task ExecuteRefundAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                const string action = "Refund";
                try
                {
                    _state.Processing("Iniciando...");
                    if (tpaRequest.Refund == null)
                        throw new EZSException(action + " request is null");
                    var tpa = Initialize(tpaRequest, _state);
                    await tpa.Refund(tpaRequest.Refund.Reference, tpaRequest.Refund.ReturnAmountCents);
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }

        /// <summary>
        /// Same queued flow, calling OpenPeriod on the driver.
        /// </summary>
        public async Task ExecuteOpenPeriodAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                const string action = "OpenPeriod";
                try
                {
                    _state.Processing("Iniciando...");
                    var tpa = Initialize(tpaRequest, _state);
                    await tpa.OpenPeriod();
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }

        /// <summary>
        /// Same queued flow, calling ClosePeriod on the driver.
        /// </summary>
        public async Task ExecuteClosePeriodAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                const string action = "ClosePeriod";
                try
                {
                    _state.Processing("Iniciando...");
                    var tpa = Initialize(tpaRequest, _state);
                    await tpa.ClosePeriod();
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }

        /// <summary>
        /// Same queued flow, calling MaintenanceMode on the driver.
        /// </summary>
        public async Task ExecuteMaintenanceModeAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                const string action = "MaintenanceMode";

                try
                {
                    _state.Processing("Iniciando...");
                    var tpa = Initialize(tpaRequest, _state);
                    await tpa.MaintenanceMode();
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }

        /// <summary>
        /// Same queued flow; the OriginalId is read from the caller's LastTransaction.
        /// </summary>
        public async Task ExecuteLastTransactionAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            _backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
            {
                var action = "LastTransaction";

                try
                {
                    _state.Processing("Iniciando...");
                    var tpa = Initialize(tpaRequest, _state);
                    await tpa.LastTransaction(tpaRequest.LastTransaction.OriginalId);
                }
                catch (Exception ex)
                {
                    _state.Failure(ex.Message);
                    _logger.Error(ex, "POST " + action + " -> Error");
                }

                return;
            });
        }
        
        /// <summary>
        /// Waits one second, then builds a real P630 driver directly from deviceIp, but only for
        /// verifone_p630. This bypasses Initialize, so no stored settings, allow-list or simulator
        /// prefix apply. Other known models get an empty TPADetails, and unknown names throw
        /// EZSTPAModelException to the caller.
        /// </summary>
        public async Task<TPADetails> ExecuteDetailsAsync(string tpaModel, string deviceIp)
        {
            await Task.Delay(1000);
            var res = new TPADetails();

            if(!Enum.TryParse<TPAModelEnum>(tpaModel, true, out var modelEnum))
                throw new EZSTPAModelException();

            if (modelEnum == TPAModelEnum.verifone_p630)
            {
                var newTPA = new TPARequestVerifoneP630();
                newTPA.LanguageCode = "Pt-pt";
                newTPA.DeviceIP = deviceIp;

                var tpa = new TPAVerifoneP630(TPARequestVerifoneP630.ToJson(newTPA), _state);
                res = tpa.Details();
            }

            return res;
        }
        
        /// <summary>
        /// Runs inline. Returns the SumUp driver's RemoveDevice result for Connect.DeviceId, or
        /// false for other models or on any exception.
        /// </summary>
        public async Task<bool> ExecuteRemoveDeviceAsync(TPARequest tpaRequest)
        {
            try
            {
                var tpa = Initialize(tpaRequest, _state);
                // _tpaModel was set by the Initialize call just above; the type test also guards
                // the cast.
                if (_tpaModel == TPAModelEnum.sumup && tpa is TPASumUp tpaSumUp)
                {
                    return await tpaSumUp.RemoveDevice(tpaRequest.Connect?.DeviceId);
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Unlike the queued operations, Connect runs inline after marking Received and pausing 100
        /// ms. The caller gets the driver's result, or false on any exception.
        /// </summary>
        public async Task<bool> ExecuteConnectAsync(TPARequest tpaRequest)
        {
            _state.Received();
            await Task.Delay(100);

            try
            {
                var tpa = Initialize(tpaRequest, _state);
                return await tpa.Connect();
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// True only for verifone_p630 and revolut, with names matched ignoring case; an unknown
        /// name throws inside the try and yields false.
        /// </summary>
        public async Task<bool> ExecuteSupportsCancellationAsync(string tpaModel)
        {
            try
            {
                if(!Enum.TryParse<TPAModelEnum>(tpaModel, true, out var modelEnum))
                    throw new EZSTPAModelException();
                return modelEnum is TPAModelEnum.verifone_p630 or TPAModelEnum.revolut;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Builds a fresh driver from the request and asks it to cancel; errors from initialisation
        /// and from the driver both give false.
        /// </summary>
        public async Task<bool> ExecuteCancelAsync(TPARequest tpaRequest)
        {
            try
            {
                var tpa = Initialize(tpaRequest, _state);
                return await tpa.Cancel();
            }
            catch (Exception e)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Returns whatever SumUp's PairDevice gives for Connect.DeviceId and DeviceName, or a
        /// boxed false for other models or errors, so callers must check the result's type.
        /// </summary>
        public async Task<object?> ExecutePairDeviceAsync(TPARequest tpaRequest)
        {
            try
            {
                var tpa = Initialize(tpaRequest, _state);
                if(_tpaModel == TPAModelEnum.sumup && tpa is TPASumUp tpaSumUp)
                {
                    return await tpaSumUp.PairDevice(tpaRequest.Connect?.DeviceId, tpaRequest.Connect?.DeviceName);
                }
                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the driver's device list for sumup and revolut; a null Revolut list, and any
        /// other model, give false.
        /// </summary>
        public async Task<object?> ExecuteGetDevicesAsync(TPARequest tpaRequest)
        {
            try
            {
                var tpa = Initialize(tpaRequest, _state);
                switch (_tpaModel)
                {
                    // Each when clause requires both the stored model and the driver's type to
                    // agree before the typed call.
                    case TPAModelEnum.sumup when tpa is TPASumUp tpaSumUp:
                        return await tpaSumUp.GetDevices();

                    case TPAModelEnum.revolut when tpa is TPARevolut tpaRevolut:
                        return await tpaRevolut.GetDevices() ?? (object)false;
                }
                return false;
            }
            catch (Exception e)
            {
                // For revolut, the failure comes back as a list response with ErrorCode -2 and the
                // innermost exception message. _tpaModel is set at the start of Initialize, so
                // unless the request itself was null it reflects this request.
                _logger.Error(e, "GetDevices failed");
                if (_tpaModel == TPAModelEnum.revolut)
                {
                    return new RevolutTerminalsListResponse
                    {
                        ErrorCode = -2,
                        Error = e.GetBaseException().Message,
                    };
                }
                return false;
            }
        }

        /// <summary>
        /// Location query for Revolut only; a null list, and any other model, give false.
        /// </summary>
        public async Task<object?> ExecuteGetLocationsAsync(TPARequest tpaRequest)
        {
            try
            {
                var tpa = Initialize(tpaRequest, _state);
                if (_tpaModel == TPAModelEnum.revolut && tpa is TPARevolut tpaRevolut)
                {
                    return await tpaRevolut.GetLocations() ?? (object)false;
                }
                return false;
            }
            catch (Exception e)
            {
                // Unlike GetDevices, every failure returns a RevolutLocationsListResponse with
                // ErrorCode -2 and the innermost exception message, whatever the model.
                _logger.Error(e, "GetLocations failed");
                return new RevolutLocationsListResponse
                {
                    ErrorCode = -2,
                    Error = e.GetBaseException().Message,
                };
            }
        }
    }
}
