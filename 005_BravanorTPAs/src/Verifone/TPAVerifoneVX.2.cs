using System;
using System.Linq;
using Newtonsoft.Json;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

public class TPAVerifoneVX : TPAVerifone
{
    public TPAVerifoneVX(TPARequestBaseCOM request, ITPAState state) : base(request,
        TPAModelEnum.VERIFONE_VX)
    {
        _state = state;
        _printMode = request.PrintMode.GetValueOrDefault();
    }

    protected override PeriodResponse ParsePeriodResponse(string rawMessage)
    {
        PeriodResponse periodResponse = new PeriodResponse();
        // The first two characters are the response code and the next four the command;
        // "00GS05..." gives "00" and "GS05". A reply shorter than six characters makes Substring
        // throw, and a GS04 or GS05 reply shorter than 23 characters throws at the receipt slice.
        string responseCode = rawMessage.Substring(0, 2);
        string commandCode = rawMessage.Substring(2, 4);
        string receiptData = "";
        if (commandCode == "GS04" || commandCode == "GS05")
        {
            receiptData = rawMessage.Substring(23);
        }

        periodResponse.CommandCode = commandCode;
        periodResponse.ResponseCode = responseCode;
        periodResponse.ReceiptData = receiptData;
        return periodResponse;
    }

    protected override void ValidatePeriodResponse(PeriodResponse periodResponse)
    {
        CloseOpenResponse response = new CloseOpenResponse();
        response.Success = false;

        if (periodResponse.CommandCode == "GS05")
        {
            response.CloseReceipt = periodResponse.ReceiptData;
            // Only a GS05 reply with code "00" or "90" succeeds; any other command, GS04 included,
            // is reported as a failure carrying the response code.
            response.Success = periodResponse.ResponseCode == "00" ||
                               periodResponse.ResponseCode == "90";
        }

        if (response.Success)
        {
            _state
                .SetMerchantReceipt(response.CloseReceipt)
                .SetContent(JsonConvert.SerializeObject(periodResponse))
                .Success(response.OperatorMessage);
        }
        else
        {
            _state
                .Failure($"ERRO - {periodResponse.ResponseCode}");
        }
    }


    protected override void ReadResponseMaintenanceMode()
    {
        if (IsConnected())
        {
            if (WaitACK())
            {
                _state.Success("Ok");
            }
            else
            {
                _state.Failure("MAINTENANCE MODE FAILED");
            }
        }
        else
        {
            _state.Failure("MAINTENANCE MODE FAILED");
        }
    }

    protected override string FormatMsg(string msg)
    {
        string text = msg + '\u0010' + '\u0003';
        return "\u0010\u0002" + text + (char)Lrc(text);
    }

    protected override bool GetStatus(bool onlyActivate = false)
    {
        // Same string as VerifoneRequest.GetStatusCommand for VX; with onlyActivate the method
        // returns true right after sending, without checking the connection or reading a reply.
        SendMsg("GS12" + '\u0001');
        if (onlyActivate) return true;

        if (IsConnected())
        {
            if (WaitACK())
            {
                StatusResponse statusResponse = ParseStatusResponse(ReadResponse(15000));
                return statusResponse.ResponseCode == "00" && statusResponse.OpenStatus == "\u0001";
            }

            return false;
        }

        return false;
    }

    protected override bool Idle()
    {
        // Same string as VerifoneRequest.GetIdleCommand for VX; once acknowledged, the method
        // returns true whatever the reply contains.
        SendMsg("GS11" + '\u0001' + "\0\0" + '\0');
        if (IsConnected())
        {
            if (WaitACK())
            {
                string msg = ReadResponse(5000);
                ParseBasicResponse(msg);
                return true;
            }

            return false;
        }

        return false;
    }

    protected override void ReadResponseOpenPeriod(PeriodResponse response)
    {
        CloseOpenResponse closeResponse = new CloseOpenResponse();
        closeResponse.Success = false;

        if (response.CommandCode == "GS04")
        {
            closeResponse.OpenReceipt = response.ReceiptData;
            // Mirrors the close check but for GS04, and stores the serialized CloseOpenResponse
            // rather than the PeriodResponse as content.
            closeResponse.Success = response.ResponseCode == "00" ||
                                    response.ResponseCode == "90";
        }

        if (closeResponse.Success)
        {
            _state.SetContent(JsonConvert.SerializeObject(closeResponse)).Success("SUCESSO");
        }
        else
        {
            _state.Failure($"ERRO - {response.ResponseCode}");
        }
    }

    protected override PaymentResponse ParsePaymentResponse(string rawMessage)
    {
        PaymentResponse paymentResponse = new PaymentResponse();
        string responseCode = rawMessage.Substring(0, 2);
        string commandCode = rawMessage.Substring(2, 4);
        string printerText = "";
        string receiptFormat = "";
        // Receipt fields are cut only for GS06 with "00": index 62 is the receipt format and
        // everything from index 65 is printer text, so such a reply must be at least 65 characters
        // or Substring throws; other replies keep both empty.
        if (commandCode == "GS06" && responseCode == "00")
        {
            printerText = rawMessage.Substring(65);
            receiptFormat = rawMessage.Substring(62, 1);
        }

        paymentResponse.CommandCode = commandCode;
        paymentResponse.ResponseCode = responseCode;
        paymentResponse.PrinterText = printerText;
        paymentResponse.ReceiptFormat = receiptFormat;
        return paymentResponse;
    }

    public override void MaintenanceMode()
    {
        try
        {
            if (!GetStatus(true))
            {
                return;
            }

            SendMsg("GS02" + '\u0001');
            if (IsConnected())
            {
                if (WaitACK())
                {
                    _state.Success("MENU MANUTENÇÃO");
                }
                else
                {
                    _state.Failure("MAINTENANCE MODE FAILED");
                }
            }
            else
            {
                _state.Failure("MAINTENANCE MODE FAILED");
            }
        }
        finally
        {
            Disconnect();
        }
    }

    public override void Refund(string reference, int returnAmountCents)
    {
        try
        {
            _state.Failure("FUNÇÃO NÃO SUPORTADA");
        }
        finally
        {
            Disconnect();
        }
    }

    public override void SupervisorMode()
    {
        try
        {
            if (!GetStatus(true))
            {
                return;
            }

            // Success is reported right after GS03 is sent, without waiting for an acknowledgement
            // or reply.
            _state.Processing("MENU SUPERVISOR");
            SendMsg("GS03" + '\u0001');
            _state.Success("Ok");
        }
        finally
        {
            Disconnect();
        }
    }

    protected override string ReadResponse(int READ_TIMEOUT)
    {
        int tickCount = Environment.TickCount;
        int num = tickCount + READ_TIMEOUT;
        bool flag = false;
        bool flag2 = false;
        string text = string.Empty;
        try
        {
            while (!flag && Environment.TickCount < num)
            {
                ReadBuffer();
                if (_bufferRead.Any<byte>())
                {
                    foreach (byte item in _bufferRead)
                    {
                        char c = (char)item;
                        if (c == '\u0002' && !flag2)
                        {
                            text = string.Empty;
                            flag2 = true;
                        }
                        else
                        {
                            if (c == '\u0003' & flag2)
                            {
                                flag = true;
                                break;
                            }

                            if (flag2)
                            {
                                text += c;
                            }
                        }
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(text))
            {
                _serialPort.Write('\u0006'.ToString());
                _logger.Information("<<RCVD<< " + text);
            }
        }
        catch (Exception ex)
        {
            _logger.Information("COMM ERROR: " + ex.Message);
        }

        return text.ToString();
    }

    protected override void ReadResponseSupervisorMode()
    {
        _state.Success("SUPERVISOR");
    }

    protected override bool ReadIdleResponse(BasicResponse response)
    {
        return true;
    }
}
