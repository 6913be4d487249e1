/*
 * Contract that produces its mapped output as a byte array.
 */
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Hardware;

[Guid("D9DFD620-1E40-4AAA-80A8-329E43140695")]
public interface IZSTagMapping
{
    byte[] Map();
}
