/*
 * Drives a Verifone payment terminal through a framed message protocol. Each public operation
 * first checks the terminal's status. It then sends one command built by VerifoneRequest, in most
 * cases waits for an acknowledgement, and reads the reply with a timeout chosen for that
 * operation. A parser and a handler supplied by the concrete terminal subclass then process the
 * reply. Progress and outcome go to the shared _state object through Processing, Success and
 * Failure calls. Every operation ends by sending the idle command and then disconnecting, in
 * nested finally blocks so that Disconnect still runs if Idle throws.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bravanor.TPAs.Exceptions;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

public abstract class TPAVerifone : BaseCOMTPA
{
  protected TPAVerifone(TPARequestBaseCOM request, TPAModelEnum tpaModel)
    : base(request, tpaModel) { }

  // Protected methods
  // Converte a resposta numa classe genérica à qual pode depois ser aplicada outra classe com mais detalhe.
  protected BasicResponse ParseBasicResponse(string rawMessage)
  {
    var response = new BasicResponse();
    // Only the header is read: characters 0–1 are the response code and 2–5 the command code. For
    // example, "00GS06..." gives ResponseCode "00" and CommandCode "GS06". A message shorter than
    // six characters makes Substring throw.
    var rc = rawMessage.Substring(0, 2);
    var cmd = rawMessage.Substring(2, 4);

    response.CommandCode = cmd;
    response.ResponseCode = rc;

    return response;
  }

  protected StatusResponse ParseStatusResponse(string rawMessage)
  {
    var response = new StatusResponse();
    var rc = rawMessage.Substring(0, 2);
    var cmd = rawMessage.Substring(2, 4);
    // Fields are filled only for a GS12 reply with code 00 or 90. Any other reply returns an
    // object with its properties left at their defaults, which GetStatus then treats as not ready.
    if (cmd == "GS12")
    {
      if (rc == "00" || rc == "90")
      {
        // After the header the layout is fixed: position 6 holds the open flag, 7–14 the POS id,
        // 15–17 the period number and 18 the period state. The reply therefore needs at least 19
        // characters here, or Substring throws.
        var activeStatus = rawMessage.Substring(6, 1);
        var pos_id = rawMessage.Substring(7, 8);
        var shift = rawMessage.Substring(15, 3);
        var state = rawMessage.Substring(18, 1);

        response.CommandCode = cmd;
        response.ResponseCode = rc;
        response.OpenStatus = activeStatus;
        response.POSID = pos_id;
        response.PeriodNumber = shift;
        response.PeriodState = state;
      }
    }

    return response;
  }

  /// <summary>
  /// Maps a terminal response code to the text shown to the operator when a purchase fails. Unknown
  /// codes give an empty string, so Purchase then shows only the code in brackets.
  /// </summary>
  protected string GetPurchaseError(string responseCode)
  {
    switch (responseCode)
    {
      case "71":
        return "CANCELADO";
      case "72":
        return "ERRO DE COMUNICAÇÃO";
      case "75":
        return "RECUSADO PELA LORDERIO";
      case "76":
        return "TERMINAL NÃO CONFIGURADO";
      case "77":
        return "PERIODO INVALIDO";
      case "78":
        return "RECUSADO PELA LORDERIO";
      case "79":
        return "FECHO/ABERTURA NECESSARIO";
      case "80":
        return "TIMEOUT";
      case "82":
        return "WRONG COMMAND SIZE";
      case "83":
        return "VALOR INVÁLIDO";
      case "89":
        return "ERRO RECIBO";
      case "90":
        return "ERRO RECIBO";
      case "RE":
        return "RETIRE CARTAO";
      case "RO":
        return "RETIRE CARTAO";
      case "FF":
        return "COMMAND UNKNOWN";
      case "FM":
        return "USAR BANDA MAGNETICA";
      case "FA":
        return "UNKNOWN COMMAND VERSION";
      case "VV":
        return "FECHO SUPERVISOR NECESSARIO";
      case "XX":
        return "EXECUTION ERROR";
      case "SD":
        return "COMMAND NOT AVAILABLE";
      default:
        return "";
    }
  }

  public override async Task ClosePeriod()
  {
    try
    {
      // Ready has already set the failure state. Returning here still runs the finally block, so
      // the terminal is idled and disconnected even when the status check failed.
      if (!Ready(true))
        return;

      _state.Processing("FECHO PERIODO");

      SendMsg(
        VerifoneRequest.GetClosePeriodCommand(_tpaModel)
      );

      if (IsConnected() && WaitACK())
      {
        _state.Processing("AGUARDE");

        // Period closing and opening read with 60000, payments and refunds with 300000, the status
        // check with 15000 and idle with 5000.
        var body = ReadResponse(60000);

        var responseObj = ParsePeriodResponse(body);
        // The subclass checks the parsed reply and reports the outcome on _state.
        ValidatePeriodResponse(responseObj);
      }
      else
      {
        _state.Failure("ERRO DE COMUNICAÇÃO");
      }
    }
    finally
    {
      try
      {
        Idle();
      }
      finally
      {
        Disconnect();
      }
    }
  }

  public override async Task MaintenanceMode()
  {
    try
    {
      if (!Ready(true))
        return;

      _state.Processing("COMUNICAÇÃO");

      SendMsg(
        VerifoneRequest.GetMaintenanceModeCommand(_tpaModel)
      );
      _state.Processing("MANUTENÇÃO");

      // Unlike the other operations, this one makes no IsConnected/WaitACK check; the subclass's
      // ReadResponseMaintenanceMode does all reading and state reporting.
      ReadResponseMaintenanceMode();
    }
    finally
    {
      try
      {
        Idle();
      }
      finally
      {
        Disconnect();
      }
    }
  }

  public override async Task OpenPeriod()
  {
    try
    {
      if (!Ready(true))
        return;

      _state.Processing("COMUNICAÇÃO");

      SendMsg(
        VerifoneRequest.GetOpenPeriodCommand()
      );
      if (IsConnected() && WaitACK())
      {
        var body = ReadResponse(60000);
        var responseObj = ParsePeriodResponse(body);

        ReadResponseOpenPeriod(responseObj);
      }
      else
      {
        _state.Failure("ERRO DE COMUNICAÇÃO");
      }
      Thread.Sleep(1000);
    }
    finally
    {
      try
      {
        Idle();
      }
      finally
      {
        Disconnect();
      }
    }
  }

  public override async Task Purchase(int cents)
  {
    try
    {
      // Stays false on every path that does not reach an approved reply, so the closing summary
      // also reports failure when the ACK is missing.
      var purchaseResult = false;
      if (!Ready(false))
        return;

      _state.Processing("COMUNICAÇÃO");
      SendMsg(
        VerifoneRequest.GetPurchaseCommand(cents, _tpaModel)
      );

      if (IsConnected() && WaitACK())
      {
        _state.Processing("PAGAMENTO");

        var body = ReadResponse(300000);
        var responseObj = ParsePaymentResponse(body);

        // Only a GS06 reply with response code 00 counts as approved; any other command or code
        // goes to the failure branch.
        purchaseResult = (
          responseObj.CommandCode == "GS06"
          && responseObj.ResponseCode == "00"
        );
        if (purchaseResult)
        {
          // The VX sends one printer text for both receipts; the P400 sends the two receipts.
          _state
            .SetCustomerReceipt(responseObj.ReceiptDataCustomer ?? responseObj.PrinterText)
            .SetMerchantReceipt(responseObj.ReceiptDataMerchant ?? responseObj.PrinterText)
            // Any receipt format other than "0" tells the operator to check the signature.
            .Success(responseObj.ReceiptFormat != "0" ? "Verifique a Assinatura" : "SUCESSO");
        }
        else
        {
          // For example, code "80" gives "TIMEOUT (80)", while an unmapped code such as "ZZ" gives
          // " (ZZ)".
          _state.Failure(
            $"{GetPurchaseError(responseObj.ResponseCode)} ({responseObj.ResponseCode})"
          );
        }
      }
      else
      {
        _state.Failure("ERRO DE COMUNICAÇÃO");
      }

      // Runs after the detailed outcome above, so the last state reported is this summary rather
      // than the more detailed message.
      if (purchaseResult)
      {
        _state.Success("COMPRA EFETUADA");
      }
      else
      {
        _state.Failure("COMPRA NÃO EFETUADA");
      }

      Thread.Sleep(1000);
    }
    finally
    {
      try
      {
        Idle();
      }
      finally
      {
        Disconnect();
      }
    }
  }

  public override async Task Refund(string reference, int returnAmountCents)
  {
    try
    {
      if (!Ready(false))
        return;

      _state.Processing("COMUNICAÇÃO");
      SendMsg(
        VerifoneRequest.GetRefundCommand(returnAmountCents, reference, _tpaModel)
      );

      if (IsConnected() && WaitACK())
      {
        _state.Processing("DEVOLUÇÃO");

        var body = ReadResponse(300000);
        var responseObj = ParseRefundResponse(body);

        // The subclass handler turns the parsed refund reply into the success or failure state.
        ReadResponseRefund(responseObj);
      }
      else
      {
        _state.Failure("ERRO DE COMUNICAÇÃO");
      }
    }
    finally
    {
      try
      {
        Idle();
      }
      finally
      {
        Disconnect();
      }
    }
  }

  public override async Task SupervisorMode()
  {
    try
    {
      if (!Ready(false))
        return;

      _state.Processing("COMUNICAÇÃO");
      SendMsg(
        VerifoneRequest.GetSupervisorModeCommand()
      );
      if (IsConnected() && WaitACK())
      {
        ReadResponseSupervisorMode();
      }
      else
      {
        _state.Failure("SUPERVISOR MODE ERROR");
      }
    }
    finally
    {
      try
      {
        Idle();
      }
      finally
      {
        Disconnect();
      }
    }
  }

  // Métodos auxiliares
  protected static byte Lrc(string s)
  {
    // XORs the low byte of every character. For example, "AB" gives 0x41 ^ 0x42 = 0x03, and an
    // empty string gives 0. The byte cast truncates characters above 255.
    var data = s.ToArray();
    var result = (byte)0;
    foreach (var b in data)
    {
      result ^= (byte)b;
    }

    return result;
  }

  protected override string FormatMsg(string msg)
  {
    var start = "\u0010\u0002";
    var end = "\u0010\u0003";
    // The check byte covers the body plus the end marker but not the start marker. It is appended
    // as one character after the end marker.
    msg = msg + end;
    return start + msg + (char)Lrc(msg);
  }

  /// <summary>
  /// The terminal's status; a terminal that is not ready ends the job.
  /// </summary>
  private bool Ready(bool onlyActivate)
  {
    // Passes the flag straight to GetStatus; a false result leaves the caller to return early.
    if (GetStatus(onlyActivate))
      return true;
    _state.Failure("TPA INDISPONÍVEL");
    return false;
  }

  protected override bool GetStatus(bool onlyActivate = false)
  {
    // onlyActivate não é usado
    var result = false;
    SendMsg(
      VerifoneRequest.GetStatusCommand(_tpaModel)
    );
    if (IsConnected() && WaitACK())
    {
      var body = ReadResponse(15000);
      var bodyObj = ParseStatusResponse(body);

      // The terminal counts as available only for response code 00 with an open flag equal to the
      // character with code 1. A GS12 reply with code 90 is parsed but still yields false.
      result = (
        bodyObj.ResponseCode == "00" &&
        bodyObj.OpenStatus == "\u0001"
      );
    }

    return result;
  }

  protected override bool Idle()
  {
    var result = false;
    SendMsg(
      VerifoneRequest.GetIdleCommand(_tpaModel)
    );
    if (IsConnected() && WaitACK())
    {
      var body = ReadResponse(5000);
      var responseObj = ParseBasicResponse(body);

      // The subclass decides from the header alone whether idling worked; the operations above
      // ignore this return value.
      result = ReadIdleResponse(responseObj);
    }
    else
    {
      result = false;
    }

    return result;
  }

  /// <summary>
  /// Hooks each terminal model implements: reading a raw reply, parsing the model's reply layouts,
  /// and turning parsed replies into _state updates.
  /// </summary>
  protected abstract override string ReadResponse(int READ_TIMEOUT);
  protected abstract PeriodResponse ParsePeriodResponse(string rawMessage);
  protected abstract PaymentResponse ParsePaymentResponse(string rawMessage);
  protected abstract void ValidatePeriodResponse(PeriodResponse periodResponse);
  protected abstract void ReadResponseMaintenanceMode();
  protected abstract void ReadResponseOpenPeriod(PeriodResponse response);
  protected abstract RefundResponse ParseRefundResponse(string rawMessage);
  protected abstract void ReadResponseRefund(RefundResponse response);
  protected abstract void ReadResponseSupervisorMode();
  protected abstract bool ReadIdleResponse(BasicResponse response);
}
