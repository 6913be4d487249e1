/*
 * Drives a Paytef card terminal over HTTP on the device's port 8887. JSON request classes are
 * serialized and posted, and response classes receive the replies. Purchase first checks
 * pinpad/status through GetStatus, then posts transaction/start. Once the terminal reports the
 * transaction started, Purchase hands off to Poll, which repeats transaction/poll until the status
 * reads finished. Refund follows the same start-and-poll path with a refund request that names the
 * purchase's operation number, but it skips the status check. Outcomes go to the shared state
 * object as Processing, Success or Failure, using texts from the language pack loaded in the
 * constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Bravanor.Commons;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Paytef;

/// <summary>
/// Base for requests that only need a pinpad selector. Its default "*" is sent as "pinpad" unless a
/// caller changes it.
/// </summary>
public class PaytefBaseRequest
{
	public PaytefBaseRequest()
	{
		Pinpad = "*";
	}

	[Newtonsoft.Json.JsonProperty("pinpad")]
	public string Pinpad { get; set; }
}

public class PaytefLanguageRequest : PaytefBaseRequest
{
	/// <summary>
	/// Lower-cases the code before it is sent. A null code throws here because ToLower is called on
	/// it directly.
	/// </summary>
	public PaytefLanguageRequest(string languageCode)
	{
		Language = languageCode.ToLower();
	}

	[Newtonsoft.Json.JsonProperty("language")]
	public string Language { get; set; }
}

public class PaytefExecuteOptions
{
	/// <summary>
	/// "polling" matches how the result is fetched afterwards: Purchase and Refund call Poll rather
	/// than waiting on the start call.
	/// </summary>
	public PaytefExecuteOptions()
	{
		Method = "polling";
	}

	[Newtonsoft.Json.JsonProperty("method")]
	public string Method { get; set; }
}

public class PaytefTransactionRequest
{
	/// <summary>
	/// The defaults describe a plain sale with no confirmation step. Callers fill in the amount in
	/// cents and the reference.
	/// </summary>
	public PaytefTransactionRequest()
	{
		ExecuteOptions = new PaytefExecuteOptions();
		OpType = "sale";
		RequireConfirmation = false;
	}

	[Newtonsoft.Json.JsonProperty("executeOptions")]
	public PaytefExecuteOptions ExecuteOptions { get; set; }

	[Newtonsoft.Json.JsonProperty("opType")]
	public string OpType { get; set; }

	[Newtonsoft.Json.JsonProperty("requestedAmount")]
	public int RequestedAmount { get; set; }

	[Newtonsoft.Json.JsonProperty("requireConfirmation")]
	public bool RequireConfirmation { get; set; }

	[Newtonsoft.Json.JsonProperty("transactionReference")]
	public string TransactionReference { get; set; }
}

public class PaytefRefundRequest : PaytefTransactionRequest
{
	/// <summary>
	/// Reuses the sale fields but switches opType to "refund". Refund replaces OperationDetails
	/// with one that carries the purchase's operation number.
	/// </summary>
	public PaytefRefundRequest()
	{
		OpType = "refund";
		OperationDetails = new PayTefOperationDetails();
	}

	[Newtonsoft.Json.JsonProperty("operationDetails")]
	public PayTefOperationDetails OperationDetails { get; set; }
}

public class PayTefOperationDetails
{
	public PayTefOperationDetails()
	{
	}

	[Newtonsoft.Json.JsonProperty("previousOperationNumber")]
	public int PreviousOperationNumber { get; set; }
}

/// <summary>
/// The response classes hold only the fields the methods read. GetStatus reads DatacenterMessage
/// and the pinpad statuses, the start call reads Info.Started, and Poll reads Result and
/// Info.TransactionStatus.
/// </summary>
public class PaytefStatusResponse
{
	public PaytefStatusResponse()
	{
	}

	public PaytefStatusResult Result { get; set; }
}

public class PaytefStatusResult
{
	public PaytefStatusResult()
	{
	}

	public string DatacenterMessage { get; set; }
	public Pinpad[] Pinpads { get; set; }
}

public class Pinpad
{
	public Pinpad()
	{
	}

	public string Status { get; set; }
}

public class PaytefTransactionResponse
{
	public PaytefTransactionResponse()
	{
	}

	public PaytefTransactionInfo Info { get; set; }
}

public class PaytefTransactionInfo
{
	public PaytefTransactionInfo()
	{
	}

	public bool Started { get; set; }
}

public class PaytefPollResponse
{
	public PaytefPollResponse()
	{
	}

	public PaytefPollResult Result { get; set; }
	public PaytefPollInfo Info { get; set; }
}

public class PaytefPollResult
{
	public PaytefPollResult()
	{
	}

	public bool Approved { get; set; }
	public bool Failed { get; set; }
	public string ResultText { get; set; }

	public bool NeedsSignature { get; set; }

	/// <summary>
	/// This is text, while PreviousOperationNumber is an int. Refund parses the stored text back
	/// with int.TryParse.
	/// </summary>
	public string PaytefOperationNumber { get; set; }
}

public class PaytefPollInfo
{
	public PaytefPollInfo()
    {
    
    }

	public string TransactionStatus { get; set; }
}

public class TPAPaytef : BaseAPITPA
{
	private string _baseUrl;
	private string _languageCode;
	private ZSHttpClient _client;
	private TPALanguagePack _languagePack;

	public TPAPaytef(TPARequestPaytef request, ITPAState state)
		: base(TPAModelEnum.PAYTEF)
	{
		_state = state;

        _baseUrl = "http://" + request.DeviceIP + ":8887";
        _languageCode = request.LanguageCode;

		_client = new ZSHttpClient(_baseUrl, _logger);

		_languagePack = ZSLocalization.GetLanguage<TPALanguagePack>(_languageCode, "");
    }

	/// <summary>
	/// Posts transaction/poll repeatedly until Info.TransactionStatus equals "finished"
	/// (case-insensitive) or a reply comes back null. It returns the last reply received.
	/// </summary>
	public async Task<PaytefPollResponse> Poll()
	{
        PaytefPollResponse response = null;

        PaytefBaseRequest request = new PaytefBaseRequest();

		try
		{
			do
            {
                response = await _client.PostRequest<PaytefPollResponse>("transaction/poll", JsonConvert.SerializeObject(request));

				// Pauses one second only while there is no Result and the transaction is
				// unfinished. If a Result is present but the status is not yet finished, the next
				// poll goes out without a pause.
				if (response != null && response.Result == null && !response.Info.TransactionStatus.Equals("finished", StringComparison.OrdinalIgnoreCase))
					Thread.Sleep(1_000);

            } while (response != null && !response.Info.TransactionStatus.Equals("finished", StringComparison.OrdinalIgnoreCase));
		}
		catch (Exception e)
		{
			// On an exception the last reply received is still returned, which may be unfinished
			// or null. Callers test only for null.
			_logger.Information("==EXCEPTION_ONPOLL==" + e.Message);
        }

		return response;
    }
	public override async Task Purchase(int cents)
	{
		// The transaction reference is a random number from 0 to 99,999,999, sent as text.
		Random rnd = new Random();

        _state.Processing(_languagePack.PAYMENT);

        PaytefTransactionRequest request = new PaytefTransactionRequest
        {
            RequestedAmount = cents,
            TransactionReference = rnd.Next(100000000).ToString()
        };

        // GetStatus has already reported its own Failure or "in service" Processing. On false,
        // Purchase overwrites that with TPA_ERROR and never starts a transaction.
        if (!await GetStatus())
        {
            _state.Failure(_languagePack.TPA_ERROR);
            return;
        }

		try
		{
			PaytefTransactionResponse response = await _client.PostRequest<PaytefTransactionResponse>("transaction/start", JsonConvert.SerializeObject(request));

			// Only HTTP 200 counts as accepted. Any other code puts the client's LastError text
			// into the failure message.
			if (_client.LastCode == System.Net.HttpStatusCode.OK)
			{
				if (response.Info.Started)
				{
                    _state.Processing(_languagePack.WAIT_TPA);

                    PaytefPollResponse pollingResponse = await Poll();

					if (pollingResponse != null)
					{
						// Success needs Approved true and Failed false. Any other combination goes
						// to the failure branch, which shows the terminal's ResultText.
						if (pollingResponse.Result.Approved && !pollingResponse.Result.Failed)
						{
							// The operation number is the reference a refund names.
							_state.SetContent(pollingResponse.Result.PaytefOperationNumber);
							// The signature case is still reported as Success, only with a
							// different message.
							if (pollingResponse.Result.NeedsSignature)
								_state.Success(_languagePack.SIGNATURE_NEEDED);
							else
								_state.Success(_languagePack.SUCCESS);

							return;
						}
						else
						{
							_logger.Information("==ERROR_ONPURCHASE==" + pollingResponse.Result.ResultText);
							_state.Failure(_languagePack.ERROR + ": " + pollingResponse.Result.ResultText);
						}
					}
					else
					{
						_state.Failure(_languagePack.TPA_ERROR);
					}
				}
				else
				{
					_state.Failure(_languagePack.TPA_ERROR);
					return;
				}
			}
			else
			{
                _logger.Information("==EXCEPTION_ONPURCHASE==" + _client.LastError);
                _state.Failure(_languagePack.TPA_ERROR + ": " + _client.LastError);
            }
        }
		catch (Exception e)
		{
            _logger.Information("==EXCEPTION_ONPURCHASE==" + e.Message);
            _state.Failure(_languagePack.TPA_ERROR + ": " + e.Message);
        }
	}

	/// <summary>
	/// Reverses an earlier purchase identified by the operation number that Purchase stored with
	/// SetContent. It uses the same start-then-Poll sequence, without the status check.
	/// </summary>
	public override async Task Refund(string reference, int returnAmountCents)
	{
        _state.Processing(_languagePack.REFUND);

        Random rnd = new Random();

        // A reference that is not a whole number leaves operationNumber at 0, and 0 is still sent
        // as previousOperationNumber.
        int.TryParse(reference, out int operationNumber);

        PaytefRefundRequest request = new PaytefRefundRequest
        {
            OperationDetails = new PayTefOperationDetails { PreviousOperationNumber = operationNumber },
            RequestedAmount = returnAmountCents,
            TransactionReference = rnd.Next(100000000).ToString()
        };

        try
        {
            PaytefTransactionResponse response = await _client.PostRequest<PaytefTransactionResponse>("transaction/start", JsonConvert.SerializeObject(request));

            if (_client.LastCode == System.Net.HttpStatusCode.OK)
			{
                if (response.Info.Started)
                {
                    _state.Processing(_languagePack.WAIT_TPA);

                    PaytefPollResponse pollingResponse = await Poll();

					if (pollingResponse != null)
					{
						if (pollingResponse.Result.Approved && !pollingResponse.Result.Failed)
						{
							_state.Success(_languagePack.SUCCESS);
							return;
						}
						else
						{
							_logger.Information("==ERROR_ONREFUND==" + pollingResponse.Result.ResultText);
							// Unlike Purchase, a declined refund shows the terminal's ResultText
							// without the ERROR prefix.
							_state.Failure(pollingResponse.Result.ResultText);
						}
                    }
					else
					{
						_state.Failure(_languagePack.TPA_ERROR);
					}
                }
                else
                {
                    _state.Failure(_languagePack.TPA_ERROR);
                }
            }
			else
			{
                _logger.Information("==EXCEPTION_ERROR_ONREFUND==" + _client.LastError);
                _state.Failure(_languagePack.TPA_ERROR + ": " + _client.LastError);
            }
		}
		catch (Exception e)
		{
            _logger.Information("==EXCEPTION_ONREFUND==" + e.Message);
            _state.Failure(_languagePack.TPA_ERROR + ": " + e.Message);
        }
    }

    /// <summary>
    /// Asks the terminal whether it is in service and reports the outcome on the state object
    /// itself. It returns true only when every check in the expression passes.
    /// </summary>
    protected async Task<bool> GetStatus(bool onlyActivate = false)
	{
        bool result = false;

        PaytefLanguageRequest request = new PaytefLanguageRequest(_languageCode);

		try
		{
			PaytefStatusResponse response = await _client.PostRequest<PaytefStatusResponse>("pinpad/status", JsonConvert.SerializeObject(request));

			if (_client.LastCode == System.Net.HttpStatusCode.OK)
            {
                // Requires DatacenterMessage to be exactly "OK" (case-sensitive), at least one
                // pinpad, and a first pinpad whose status lacks "disconnected". For example,
                // "connected" passes and "disconnected" fails.
                result = response.Result.DatacenterMessage.Equals("OK") && response.Result.Pinpads.Length > 0 && !response.Result.Pinpads[0].Status.Contains("disconnected");

				if (!result)
                {
					_state.Failure(_languagePack.OUT_OF_SERVICE);
					_logger.Information("==NOTIFY_OUT_OF_SERVICE==" + "datacenterMessage: " + response.Result.DatacenterMessage + " pinpadStatus: " + response.Result.Pinpads[0].Status);
                }
				else
                {
					_state.Processing(_languagePack.IN_SERVICE);
                    _logger.Information("==NOTIFY_IN_SERVICE==");
                }
            }
			else
			{
                _logger.Information("==EXCEPTION_ONGETSTATUS== " + _client.LastError);
                _state.Failure(_languagePack.TPA_ERROR + _client.LastError);
            }
        }
		catch (Exception e)
		{
			_logger.Information("==EXCEPTION_ONGETSTATUS== " + e.Message);
			_state.Failure(_languagePack.TPA_ERROR + " : " + e.Message);
        }

		return result;
    }
}
