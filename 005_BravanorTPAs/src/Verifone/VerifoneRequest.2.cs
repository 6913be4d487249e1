/*
 * Builds the command strings sent to Verifone VX and P400 terminals, choosing a layout per
 * TPAModelEnum value; the model-dependent builders throw NotImplementedException for any other
 * model.
 */
using System;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

internal static class VerifoneRequest
{
    #region Payment

    public static string GetPurchaseCommand(int cents, TPAModelEnum model)
    {
        // Cents are padded to eight digits, so 1234 becomes "00001234"; P400 appends three '0'
        // characters after it and VX puts three control characters before it. PadLeft never
        // truncates, so nine or more digits are sent as they are.
        string text = cents.ToString();
        text = text.PadLeft(8, '0');

        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return $"GS06{'\u0003'}{'\u0002'}{'\u0001'}{text}";

            case TPAModelEnum.VERIFONE_P400:
                return $"GS060000000000{'\u0001'}{'\u0001'}{text}000";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    public static string GetRefundCommand(int cents, string reference, TPAModelEnum model)
    {
        // D7 pads to seven digits, giving "0001234" for 1234; it follows the reference, which is
        // inserted as given with no padding or length check.
        string text = cents.ToString("D7");

        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                // VX gets an empty command; TPAVerifoneVX.Refund never sends one and reports a
                // failure instead.
                return string.Empty;

            case TPAModelEnum.VERIFONE_P400:
                return $"GS07{'\u0002'}0000000000{'\u0001'}{reference}{text}";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    #endregion

    #region Common Commands

    public static string GetSupervisorModeCommand()
    {
        return $"GS03{'\u0001'}";
    }


    public static string GetStatusCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return $"GS12{'\u0001'}";

            case TPAModelEnum.VERIFONE_P400:
                return $"GS12{'\u0002'}";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }


    public static string GetIdleCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return $"GS11{'\u0001'}{'\0'}{'\0'}{'\0'}";

            case TPAModelEnum.VERIFONE_P400:
                return $"GS11{'\u0004'}{'\0'}{'\0'}{'\u0001'}{'\0'}";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    public static string GetClosePeriodCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                // Both models use the same close-period string.
                return "GS05\u0001\u0001";

            case TPAModelEnum.VERIFONE_P400:
                return "GS05\u0001\u0001";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    public static string GetMaintenanceModeCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                // For VX this equals the VX string from GetStatusCommand, while P400 uses GS02.
                return "GS12\u0001";

            case TPAModelEnum.VERIFONE_P400:
                return "GS02\u0001";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }


    #endregion
    
    #region Period

    public static string GetOpenPeriodCommand()
    {
        return $"GS04{'\u0001'}{'\u0001'}";
    }

    #endregion
}
