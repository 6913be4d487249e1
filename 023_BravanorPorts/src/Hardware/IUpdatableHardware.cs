/*
 * Generic contract that receives the current list of reference-type items to update from.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Bravanor.Ports.Hardware;

[Guid("87FB0770-13BB-4911-98C9-581A98684D66")]
public interface IUpdatableHardware<T> where T : class
{
    void Update(List<T> currentList);
}
