/*
 * Immutable value pairing a decimal amount with a cash type.
 */
namespace PrideVia.UI.Wpf.Services;

public sealed record CashInDialogResult(decimal Amount, JalbeNo.CashType Cash);
