/*
 * Contract that turns a decoded tag into the byte command for its kind: cut, image, QR code,
 * barcode, drawer, print, print line or table.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Hardware;

[Guid("3466790D-91AD-47D3-BC48-AF9B50D0C87F")]
public interface IZSBuildCommands
{
    byte[] ConvertToCutCommand(TagDecode tag);

    byte[] ConvertToImageCommand(TagDecode tag);

    byte[] ConvertToQRCodeCommand(TagDecode tag);

    byte[] ConvertToBarCodeCommand(TagDecode tag);

    byte[] ConvertToDrawerCommand(TagDecode tag);

    byte[] ConvertToPrintCommand(TagDecode tag);

    byte[] ConvertToPrintLnCommand(TagDecode tag);

    byte[] ConvertToTableCommand(TagDecode tag);
}
