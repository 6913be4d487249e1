/*
 * Loads the MyPOS bridge library on first use and caches both the bridge and the COM interface it
 * yields in static fields shared by every caller. Release disposes the bridge and clears both
 * fields, so the next GetInterface call loads the library afresh.
 */
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading.Channels;
using System.Runtime.InteropServices;
using Bravanor.Commons;

namespace Bravanor.TPAs.MyPos
{
    class MyPOSLib
    {
        /// <summary>
        /// The MyPOS lib
        /// </summary>
        static Bridge _bridge;
        static IMyPOS _source;

        public static IMyPOS GetInterface()
        {
            if (_bridge == null)
            {
                _bridge = new Bridge(Commons.BridgeDLLNames.MyPos);


                // If creation or the cast fails, _bridge stays set while _source stays null, so
                // later calls skip this block and return null until Release runs.
                if (!_bridge.CreateLib(out IntPtr pUnknown))
                    return null;

                _source = Marshal.GetObjectForIUnknown(pUnknown) as IMyPOS;

                if (_source == null)
                {
                    // Returns the reference handed out by CreateLib when the object does not
                    // implement IMyPOS.
                    Marshal.Release(pUnknown);
                    return null;
                }
            }

            return _source;
        }

        public static void Release()
        {
            if (_bridge != null)
            {
                _bridge.Dispose();
                _bridge = null;
                _source = null;
            }
        }
    }
}
