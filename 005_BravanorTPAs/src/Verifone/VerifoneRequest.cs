/*
 * Builds the command strings sent to Verifone terminals, with one static method per operation and
 * the layout chosen by TPA model. The strings combine a GS code, Separator control characters and
 * fixed-width numeric fields. Any model other than VERIFONE_VX and VERIFONE_P400 throws
 * NotImplementedException, while some model and operation pairs return an empty string instead of
 * a command.
 */
using System;
using Bravanor.TPAs.Model;

namespace Bravanor.TPAs.Verifone;

internal static class VerifoneRequest
{
    public static string GetPurchaseCommand(int cents, TPAModelEnum model)
    {
        // Amounts are zero-padded to eight digits, so 1234 cents becomes "00001234"; longer values
        // are not cut.
        string strCents = cents.ToString();
        strCents = strCents.PadLeft(8, '0');

        switch(model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return $"GS06\u0003{Separator.SENTCHAR_STX}{Separator.SENTCHAR_FORMAT1}{strCents}";

            case TPAModelEnum.VERIFONE_P400:
                // The P400 form adds three zeros after the padded amount, so 1234 cents ends in
                // "00001234000".
                return $"GS060000000000{Separator.SENTCHAR_FORMAT1}{Separator.SENTCHAR_FORMAT1}{strCents}000";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }

    }

    public static string GetRefundCommand(int cents, string reference, TPAModelEnum model)
    {
        // Refunds pad to seven digits instead, so 1234 becomes "0001234", placed right after the
        // reference with no separator.
        string strCents = cents.ToString("D7");

        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                // For VX, callers receive an empty string here rather than an exception.
                return string.Empty;

            case TPAModelEnum.VERIFONE_P400:
                return $"GS07{Separator.SENTCHAR_STX}0000000000{Separator.SENTCHAR_FORMAT1}{reference}{strCents}";

            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    /// <summary>
    /// Takes no model, so both terminal models get the same string.
    /// </summary>
    public static string GetSupervisorModeCommand()
    {
        return $"GS03{Separator.SENTCHAR_FORMAT1}";
    }

    public static string GetStatusCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return $"GS12{Separator.SENTCHAR_FORMAT1}";
            case TPAModelEnum.VERIFONE_P400:
                return $"GS12{Separator.SENTCHAR_STX}";
            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    public static string GetIdleCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return $"GS11{Separator.SENTCHAR_FORMAT1}{Separator.NULL_CHAR}{Separator.NULL_CHAR}{Separator.NULL_CHAR}";
            case TPAModelEnum.VERIFONE_P400:
                return $"GS11{Separator.SENTCHAR_EOT}{Separator.NULL_CHAR}{Separator.NULL_CHAR}{Separator.SENTCHAR_FORMAT1}{Separator.NULL_CHAR}";
            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    public static string GetClosePeriodCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                return "GS05\u0001\u0001";
            case TPAModelEnum.VERIFONE_P400:
                // P400 returns an empty string here rather than throwing.
                return "";
            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    public static string GetMaintenanceModeCommand(TPAModelEnum model)
    {
        switch (model)
        {
            case TPAModelEnum.VERIFONE_VX:
                // For VX this is the same string GetStatusCommand returns.
                return $"GS12{Separator.SENTCHAR_FORMAT1}";
            case TPAModelEnum.VERIFONE_P400:
                return $"GS02{Separator.SENTCHAR_FORMAT1}";
            default:
                throw new NotImplementedException("TPA Model not implemented");
        }
    }

    /// <summary>
    /// Like GetSupervisorModeCommand, takes no model, so both models get the same string.
    /// </summary>
    public static string GetOpenPeriodCommand()
    {
        return $"GS04{Separator.SENTCHAR_FORMAT1}{Separator.SENTCHAR_FORMAT1}";
    }
}
