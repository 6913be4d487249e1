namespace Bravanor.Commons;

public static class ZSMath
{
    /// <summary>
    /// Rounds half away from zero to the given number of decimal digits.
    /// </summary>
    public static decimal ZSRoundTo(decimal value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);
}
