/*
 * Declares an empty public class that has only a parameterless constructor.
 */
using lorderio.mpos.framework.services.communication.ped;

namespace PEDSDKWindows7Lib
{
    public class Class1
    {
        public Class1() { }
    }
}
