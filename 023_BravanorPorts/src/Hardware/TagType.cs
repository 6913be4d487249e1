/*
 * Tag kinds numbered in the order TagDecode lists tag names; -1 marks an unrecognised name.
 */
namespace Bravanor.Ports.Hardware;

public enum TagType
{
    Unknown = -1,
    Header = 0,
    Drawer = 1,
    Cut = 2,
    BarCode = 3,
    Image = 4,
    QRCode = 5,
    PrintLn = 6,
    Print = 7,
    Table = 8,
    Column = 9,
    Line = 10,
    Custom_line = 11
}
