using CylaZa.Domain.Entities;

namespace CylaZa.Ports;

/// <summary>
/// Promotion Port
/// </summary>
public interface IPromotionPort
{
    /// <summary>
    /// Checks if the can calculate promotion.
    /// </summary>
    /// <returns>Whether can calculate or not.</returns>
    bool CanCalculate();
    /// <summary>
    /// Initializes the calculate promotion.
    /// </summary>
    /// <param name="changed">Has changed the transaction.</param>
    /// <returns>The transaction changed.</returns>
    Transaction Calculate(out bool changed);
}
