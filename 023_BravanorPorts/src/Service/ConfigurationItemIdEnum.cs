/*
 * Kinds of configurable item: printer, TPA, scale and cashier, numbered from zero.
 */
namespace Bravanor.Ports.Service;

public enum ConfigurationItemIdEnum
{
    Printer,
    TPA,
    Scale,
    Cashier
}
