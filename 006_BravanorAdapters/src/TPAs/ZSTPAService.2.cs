/*
 * Turns a payment-terminal request into a terminal driver object and runs one terminal operation
 * with it, mostly on a background queue. Each Execute method except Details and Cancel first marks
 * the shared state as received. The queued methods then hand a work item to the queue; that item
 * marks the state as processing, calls Initialize and runs one driver operation, and any exception
 * becomes a failure on the state plus a log entry. Initialize keeps a request whose Model names a
 * known terminal and otherwise rebuilds it from the station's (Posto) stored settings. It then
 * checks the configured allow list and the config payload, and only after that picks the driver.
 */
using Microsoft.Extensions.Configuration;
using Bravanor.Ports.Service;
using Bravanor.TPAs.Interfaces;
using Bravanor.TPAs.Model;
using Serilog;
using Bravanor.TPAs.Ingenico;
using Bravanor.WorkerService;
using Bravanor.TPAs.Verifone;
using Bravanor.TPAs.MyPos;
using Bravanor.TPAs.VivaWallet;
using Bravanor.TPAs.Paybyrd;
using Bravanor.TPAs.Paytef;
using Bravanor.TPAs.Comercia;
using Bravanor.TPAs.PaymentSense;
using Bravanor.Commons;
using Bravanor.TPAs.SaltPay;
using Bravanor.TPAs.MBConnect;

namespace Bravanor.Adapters.TPAs;

public class ZSTPAService : IZSTPAService
{
	private readonly ILogger _logger;
	private readonly IZSSettingsService _configService;
	private readonly IZSVersaoService _versaoService;
	private readonly IConfiguration _configuration;
	/// <summary>
	/// Progress object shared by every operation of this service; GetMyState() matches responses
	/// against its Id.
	/// </summary>
	private ITPAState _state;
	/// <summary>
	/// Work handed to this queue runs after the Execute method has returned, so callers learn the
	/// outcome only through the state.
	/// </summary>
	private readonly BackgroundWorkerQueue _backgroundWorkerQueue;
	public ZSTPAService(
    ITPAState state,
    BackgroundWorkerQueue backgroundWorkerQueue,
    ILogger logger,
    IZSSettingsService configService,
    IZSVersaoService versaoService,
    IConfiguration configuration
  )
	{
		_state = state;
		_backgroundWorkerQueue = backgroundWorkerQueue;
		_logger = logger;
		_configService = configService;
		_versaoService = versaoService;
		_configuration = configuration;
	}

	public TPAResponse GetMyState()
	{
		// Searches the static response list; yields null when no response carries the current
		// state's Id.
		return TPAResponseTransaction.Responses.FirstOrDefault(s => s.Id == _state.Id);
	}

	public TPAResponse GetMyState(string id)
	{
		// Same lookup as above, but for an Id the caller supplies instead of the shared state's.
		return TPAResponseTransaction.Responses.FirstOrDefault(s => s.Id == id);
	}

	public ITPA Initialize(TPARequest request, ITPAState state)
	{
		// A false result only happens when the settings lookup built no request; control then
		// falls to the model exception at the end of the method.
		if (ValidateRequestByConfig(request, out TPARequest? newRequest))
		{
			if (newRequest is null)
			{
				throw new ArgumentException("Request is null");
			}

			// Model matching ignores case, so "mypos" and "MyPOS" pick the same driver.
			if (!Enum.TryParse(newRequest.Model, true, out TPAModelEnum modelEnum))
			{
				throw new EZSTPAModelException();
			}

			// The allow list is checked before the payload, so a model that is not allowed fails
			// with the not-allowed exception even when its settings are complete.
			VerifyAndAllowDevicesFromConfig(modelEnum);

			if (!ValidateTPARequest(newRequest, modelEnum))
			{
				throw new ArgumentException("TPA data is null");
			}

			switch (modelEnum)
			{
				case TPAModelEnum.Ingenico:
					// Settings stored as a serial port (model 2) drive the serial terminal.
					if (newRequest.TPAConfigs is TPARequestBaseCOM ingenicoCOM)
						return new TPAIngenico(ingenicoCOM, state);
					// Any other payload is read as the Ingenico network shape and drives the TCP
					// terminal.
					var ingenicoData = TPARequestIngenico.ToJson(newRequest.TPAConfigs);
					return new TPAIngenicoTCP(ingenicoData, state);

				case TPAModelEnum.VerifoneVX:
					var verifoneDataVX = TPARequestBaseCOM.ToJson(newRequest.TPAConfigs);
					return new TPAVerifoneVX(verifoneDataVX, state);

				case TPAModelEnum.VerifoneP400:
					var verifoneDataP400 = TPARequestBaseCOM.ToJson(newRequest.TPAConfigs);
					return new TPAVerifoneP400(verifoneDataP400, state);
				case TPAModelEnum.VerifoneP630:
					var verifoneP630 = TPARequestVerifoneP630.ToJson(newRequest.TPAConfigs);
					return new TPAVerifoneP630(verifoneP630, _state);

				case TPAModelEnum.MyPOS:
					var myposData = TPARequestBaseCOM.ToJson(newRequest.TPAConfigs);
					return new TPAMyPOS(myposData, state);

				case TPAModelEnum.VivaWallet:
					var vivaWalletData = TPARequestVivaWallet.ToJson(newRequest.TPAConfigs);
					return new TPAVivaWallet(vivaWalletData, state);

				case TPAModelEnum.Paybyrd:
					var paybyrdData = TPARequestPaybyrd.ToJson(newRequest.TPAConfigs);
					return new TPAPaybyrd(paybyrdData, state);

				case TPAModelEnum.Paytef:
					var paytefData = TPARequestPaytef.ToJson(newRequest.TPAConfigs);
					return new TPAPaytef(paytefData, state);

				case TPAModelEnum.Comercia:
					var comerciaData = TPARequestComercia.ToJson(newRequest.TPAConfigs);
					return new TPAComercia(comerciaData, state);

				case TPAModelEnum.Paymentsense:
					var paymentsenseData = TPARequestPaymentSense.ToJson(newRequest.TPAConfigs);
					return new TPAPaymentSense(paymentsenseData, state);

				case TPAModelEnum.SaltPay:
					var SaltPayData = TPARequestSaltPay.ToJson(newRequest.TPAConfigs);
					return new TPASaltPay(SaltPayData, state);

				case TPAModelEnum.MBConnect:
					var MBConnectData = TPARequestMBConnect.ToJson(newRequest.TPAConfigs);
					return new TPAMBConnect(MBConnectData, state);

				case TPAModelEnum.VivaWalletEvraRa:
					var VivaWalletEvraRaData = TPARequestVivaWalletEvraRa.ToJson(newRequest.TPAConfigs);
					return new TPAVivaWalletEvraRa(VivaWalletEvraRaData, state);

				default:
					throw new EZSTPAModelException();
			}
		}
		throw new EZSTPAModelException();
	}
	/// <summary>
	/// Returns true with the caller's request untouched when Model parses. Otherwise Posto must be
	/// above zero; a null, zero or negative Posto throws ArgumentOutOfRangeException, and a
	/// positive one replaces the request with one built from stored settings.
	/// </summary>
	private bool ValidateRequestByConfig(TPARequest request, out TPARequest? newRequest)
	{
		newRequest = request;

		if (request is null)
		{
			throw new ArgumentNullException("Request is null");
		}

		// Caso Model e um Model Valido continua a validacao
		if (!string.IsNullOrEmpty(request!.Model) && Enum.TryParse(request!.Model, true, out TPAModelEnum modelEnum))
		{
			return true;
		}
		// Se Nao for nulo, Procura na base de dados a configuracao 
		else if (request.Posto is null || !(request.Posto > 0)) throw new ArgumentOutOfRangeException("Invalid Posto");

		// Null here means the stored model code matched none of the known cases.
		newRequest = LoadConfigFromDB(request);
		return newRequest != null;
	}

	/// <summary>
	/// Maps the numeric model code stored for the station to a fully filled request. Codes 2, 3, 4
	/// and 6 share serial-port settings; codes 7 to 14 each load their own settings table. Any
	/// other code leaves the result null. Example: code 6 with port, print mode and baud rate gives
	/// a serial config named VerifoneP400.
	/// </summary>
	private TPARequest LoadConfigFromDB(TPARequest request)
	{
		TPARequest? newRequest = null;

		// Verificar qual pos configurado na base de dados, de acordo com o posto
		var configTPAOptions = _configService.LoadConfigTPA(request.Posto.Value);

		switch (configTPAOptions.Model)
		{
			case 2:
			case 3:
			case 6:
			case 4:
				// The serial config is built once for the four serial codes; the inner switch only
				// chooses the model name.
				newRequest = new TPARequest()
				{
					Posto = request.Posto,
					TPAConfigs = new TPARequestBaseCOM
					{
						PortNumber = configTPAOptions.Port,
						PrintMode = configTPAOptions.PrintMode
					}.SetBaudRate(configTPAOptions.BaudRate)
				};

				switch (configTPAOptions.Model)
				{
					case 2:
						newRequest.Model = TPAModelEnum.Ingenico.GetTPAModelName();
						break;

					case 3:
						newRequest.Model = TPAModelEnum.VerifoneVX.GetTPAModelName();
						break;

					case 4:
						newRequest.Model = TPAModelEnum.MyPOS.GetTPAModelName();
						break;

					case 6:
						newRequest.Model = TPAModelEnum.VerifoneP400.GetTPAModelName();
						break;
				}
				break;

			// Language is fixed to Portuguese here, not read from settings.
			case 7:
				// Verificar os dados de configuracao do VivaWallet
				var configVivaOptions = _configService.LoadConfigVivaWallet(request.Posto.Value);

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.VivaWallet.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestVivaWallet
					{
						ClientId = configVivaOptions.ClientId,
						ClientSecret = configVivaOptions.ClientSecret,
						DeviceIP = configVivaOptions.DeviceIP,
						LanguageCode = "PT-pt",
						SourceCode = configVivaOptions.SourceCode
					}
				};
				break;

			case 8:
				// Verificar os dados de configuracao do Paybyrd
				var configPaybyrdOptions = _configService.LoadConfigPaybyrd(request.Posto.Value);

				// Paybyrd also needs the store and the decrypted serial from the version record,
				// besides its own settings.
				var versao = _versaoService.LoadVersao();

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.Paybyrd.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestPaybyrd
					{
						ApiKey = configPaybyrdOptions.ApiKey,
						Loja = versao.Loja.ToString(),
						NumPosto = request.Posto.ToString(),
						SerNum = versao.Serial,
						TerminalSerialNumber = configPaybyrdOptions.DeviceSerialNumber
					}
				};
				break;

			case 9:
				// Verificar os dados de configuracao do Paytef
				var configPaytefOptions = _configService.LoadConfigPaytef(request.Posto.Value);

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.Paytef.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestPaytef
					{
						DeviceIP = configPaytefOptions.Ip,
						LanguageCode = "PT-pt"
					}
				};
				break;

			case 10:
				// Verificar os dados de configuracao do Comercia
				var configComerciaOptions = _configService.LoadConfigComercia(request.Posto.Value);

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.Comercia.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestComercia
					{
						ApiUrl = configComerciaOptions.Ip,
						LanguageCode = "PT-pt"
					}
				};
				break;

			case 11:
				// Verificar os dados de configuracao do Paymentsense
				var configPaymentsenseOptions = _configService.LoadConfigPaymentsense(request.Posto.Value);

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.Paymentsense.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestPaymentSense
					{
						ApiKey = configPaymentsenseOptions.APIKey,
						ApiUrl = configPaymentsenseOptions.APIAdress,
						InstallerId = configPaymentsenseOptions.InstallerId,
						LanguageCode = "PT-pt",
						POSId = configPaymentsenseOptions.POSIdentifier,
						TerminalId = configPaymentsenseOptions.TerminalId
					}
				};
				break;

			case 12:
				// MBConnect needs only the device IP; no language code is set.
				var configMBOptions = _configService.LoadConfigMBConnect(request.Posto.Value);

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.MBConnect.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestMBConnect
					{
						DeviceIP = configMBOptions.DeviceIp
					}
				};
				break;

			case 13:
				// Verificar os dados de configuracao do Verifone P630
				var configVerifoneP630 = _configService.LoadConfigVerifoneP630(request.Posto.Value);

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.VerifoneP630.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestVerifoneP630
					{
						LanguageCode = "Pt-pt",
						DeviceIP = configVerifoneP630.DeviceIp,
					}
				};
				break;

			case 14:
				// Verificar os dados de configuracao do VivaWallet
				var configVivaWalletEvraRaOptions = _configService.LoadConfigVivaWalletEvraRa(request.Posto.Value);

				// Like Paybyrd, this model combines its own settings with the store and serial
				// from the version record.
				var versao2 = _versaoService.LoadVersao();

				newRequest = new TPARequest()
				{
					Model = TPAModelEnum.VivaWalletEvraRa.GetTPAModelName(),
					Posto = request.Posto,
					TPAConfigs = new TPARequestVivaWalletEvraRa
					{
						ApiEnvironment = configVivaWalletEvraRaOptions.ApiEnvironment,
						ApiKey = configVivaWalletEvraRaOptions.ApiKey,
						ApiSecret = configVivaWalletEvraRaOptions.ApiSecret,
						MerchantId = configVivaWalletEvraRaOptions.MerchantId,
						CashRegisterId = configVivaWalletEvraRaOptions.ClientId,
						SourceCode = configVivaWalletEvraRaOptions.SourceCode,
						LanguageCode = "PT-pt",
						TerminalSerialNumber = configVivaWalletEvraRaOptions.TerminalSerialNumber,
						Loja = versao2.Loja.ToString(),
						SerNum = versao2.Serial,
						Posto = request.Posto.Value,
					}
				};
				break;
		}

		// Only Purchase and Refund move onto the rebuilt request; the Execute methods read other
		// fields, such as LastTransaction, from the caller's request.
		if (newRequest is not null)
		{
			newRequest.Purchase = request.Purchase;
			newRequest.Refund = request.Refund;
		}

		return newRequest;
	}

	/// <summary>
	/// Reads the allowed names from AppSettings:AllowedDevices:TPA. A missing or empty list allows
	/// every model except SaltPay. Each entry is parsed ignoring case, and an unknown name makes
	/// Enum.Parse throw. Example: with the list ["Ingenico","MyPOS"], a VivaWallet request throws
	/// the not-allowed exception.
	/// </summary>
	private void VerifyAndAllowDevicesFromConfig(TPAModelEnum modelEnum)
	{
		var allowedModels = _configuration.GetSection("AppSettings:AllowedDevices:TPA").Get<string[]>();

		if (allowedModels != null && allowedModels.Any())
		{
			IEnumerable<TPAModelEnum> enums = allowedModels.Select(d => Enum.Parse<TPAModelEnum>(d, true));

			if (!enums.ToList().Contains(modelEnum))
			{
				throw new EZSTPAModelNotAllowedException();
			}
		}

		// Por Defeito Saltpay nao devia ser permitido
		if (modelEnum == TPAModelEnum.SaltPay)
		{
			throw new EZSTPAModelNotAllowedException();
		}
	}

	/// <summary>
	/// Passes when the payload converts to the config type the chosen driver expects; a model with
	/// no case here fails.
	/// </summary>
	private bool ValidateTPARequest(TPARequest request, TPAModelEnum modelEnum)
	{
		switch (modelEnum)
		{
			case TPAModelEnum.Ingenico:
				object? dataIngenico = TPARequestBaseCOM.ToJson(request.TPAConfigs);
				// Ingenico passes if its config reads as either the serial shape or its own shape.
				dataIngenico ??= TPARequestIngenico.ToJson(request.TPAConfigs);
				return dataIngenico != null;

			case TPAModelEnum.VerifoneVX:
			case TPAModelEnum.VerifoneP400:
			case TPAModelEnum.MyPOS:
				var dataVerifone1 = TPARequestBaseCOM.ToJson(request.TPAConfigs);
				return dataVerifone1 != null;

			case TPAModelEnum.VivaWallet:
				var dataViva = TPARequestVivaWallet.ToJson(request.TPAConfigs);
				return dataViva != null;

			case TPAModelEnum.Paybyrd:
				var dataPaybyrd = TPARequestPaybyrd.ToJson(request.TPAConfigs);
				return dataPaybyrd != null;

			case TPAModelEnum.Paytef:
				var dataPaytef = TPARequestPaytef.ToJson(request.TPAConfigs);
				return dataPaytef != null;

			case TPAModelEnum.Comercia:
				var dataComercia = TPARequestComercia.ToJson(request.TPAConfigs);
				return dataComercia != null;

			case TPAModelEnum.Paymentsense:
				var dataPaymentsense = TPARequestPaymentSense.ToJson(request.TPAConfigs);
				return dataPaymentsense != null;

			case TPAModelEnum.VerifoneP630:
				var dataVerifoneP630 = TPARequestVerifoneP630.ToJson(request.TPAConfigs);
				return dataVerifoneP630 != null;

			case TPAModelEnum.SaltPay:
				var dataSaltPay = TPARequestSaltPay.ToJson(request.TPAConfigs);
				return dataSaltPay != null;

			case TPAModelEnum.MBConnect:
				var dataMBConnect = TPARequestMBConnect.ToJson(request.TPAConfigs);
				return dataMBConnect != null;

			case TPAModelEnum.VivaWalletEvraRa:
				var dataPaymentVivaWalletEvraRa = TPARequestVivaWalletEvraRa.ToJson(request.TPAConfigs);
				return dataPaymentVivaWalletEvraRa != null;

			default:
				return false;
		}
	}

	// Supervisor Method
	public async Task ExecuteSupervisorModeAsync(TPARequest tpaRequest)
	{
		// The received mark is set before the method returns; the queued work then moves the state
		// on to processing and then to the driver's own results or a failure.
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "SupervisorMode";

			try
			{
				_state.Processing("Iniciando...");
				// Initialize runs inside the try, so bad model names, disallowed devices and
				// missing settings show up as a state failure, not as an exception to the caller.
				Initialize(tpaRequest, _state).SupervisorMode();
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// Purchase Method
	public async Task ExecutePurchaseAsync(TPARequest tpaRequest)
	{
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "Purchase";

			try
			{
				_state.Processing("Iniciando...");

				// A missing purchase section is reported through the state as a failure, because
				// the check sits inside the try.
				if (tpaRequest.Purchase is null)
				{
					throw new EZSException(type + " request is null");
				}
				// The purchase amount is passed in cents.
				Initialize(tpaRequest, _state).Purchase(tpaRequest.Purchase.Cents);
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// Refund Method
	public async Task ExecuteRefundAsync(TPARequest tpaRequest)
	{
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "Refund";

			try
			{
				_state.Processing("Iniciando...");

				if (tpaRequest.Refund is null)
				{
					throw new EZSException(type + " request is null");
				}
				// A refund needs the reference of the original transaction and the amount to
				// return, in cents.
				Initialize(tpaRequest, _state).Refund(tpaRequest.Refund.Reference, tpaRequest.Refund.ReturnAmountCents);
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// OpenPeriod Method
	public async Task ExecuteOpenPeriodAsync(TPARequest tpaRequest)
	{
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "OpenPeriod";

			try
			{
				_state.Processing("Iniciando...");

				// Opens a period on the terminal; this and the methods below follow the same
				// queued pattern.
				Initialize(tpaRequest, _state).OpenPeriod();
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// ClosePeriod Method
	public async Task ExecuteClosePeriodAsync(TPARequest tpaRequest)
	{
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "ClosePeriod";

			try
			{
				_state.Processing("Iniciando...");

				Initialize(tpaRequest, _state).ClosePeriod();
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// MaintenanceMode Method
	public async Task ExecuteMaintenanceModeAsync(TPARequest tpaRequest)
	{
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "MaintenanceMode";

			try
			{
				_state.Processing("Iniciando...");

				Initialize(tpaRequest, _state).MaintenanceMode();
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// Last Transaction
	public async Task ExecuteLastTransactionAsync(TPARequest tpaRequest)
	{
		_state.Received();
		await Task.Delay(100);

		_backgroundWorkerQueue.QueueBackgroundWorkItem(async token =>
		{
			var type = "LastTransaction";

			try
			{
				_state.Processing("Iniciando...");
				// A missing LastTransaction section throws inside the try and is recorded as a
				// failure.
				Initialize(tpaRequest, _state).LastTransaction(tpaRequest.LastTransaction!.OriginalId);
			}
			catch (Exception e)
			{
				_state.Failure(e.Message);
				_logger.Error(e, $"POST {type} -> Error");
			}
		});
	}

	// Details
	public async Task<TPADetails> ExecuteDetailsAsync(string tpaModel, string deviceIp)
	{
		// Only VerifoneP630 is queried; any other known model returns an empty TPADetails after
		// the one-second delay, and an unknown name throws. Initialize is not used, so the allow
		// list is not checked here.
		await Task.Delay(1000);
		TPADetails response = new();

		if (!Enum.TryParse(tpaModel, true, out TPAModelEnum modelEnum))
		{
			throw new EZSTPAModelException();
		}
		if (modelEnum == TPAModelEnum.VerifoneP630)
		{
			var tpaRequestVerifoneP630 = new TPARequestVerifoneP630
			{
				LanguageCode = "Pt-pt",
				DeviceIP = deviceIp
			};
			response = new TPAVerifoneP630(TPARequestVerifoneP630.ToJson(tpaRequestVerifoneP630)!, _state).Details();
		}
		return response;
	}

	// Connect Method
	public async Task<bool> ExecuteConnectAsync(TPARequest tpaRequest)
	{
		// Unlike the queued methods, Connect runs on the caller's path and returns its result
		// directly.
		_state.Received();
		await Task.Delay(100);

		try
		{
			return Initialize(tpaRequest, _state).Connect();

		}
		catch (Exception)
		{
			// Every error, including validation errors from Initialize, collapses to false, so the
			// caller cannot tell a refused model from a failed connection.
			return false;
		}
	}

	/// <summary>
	/// Only VerifoneP630 reports cancellation support; unknown names give false.
	/// </summary>
	public async Task<bool> ExecuteSupportsCancellationAsync(string tpaModel)
	{
		if (Enum.TryParse(tpaModel, true, out TPAModelEnum modelEnum))
		{
			return modelEnum == TPAModelEnum.VerifoneP630;
		}
		return false;
	}

	/// <summary>
	/// Runs at once without marking the state as received, building a fresh driver through
	/// Initialize; any exception returns false.
	/// </summary>
	public bool ExecuteCancel(TPARequest tpaRequest)
	{
		try
		{
			return Initialize(tpaRequest, _state).Cancel();
		}
		catch (Exception)
		{
			return false;
		}
	}
}
