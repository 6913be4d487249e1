/*
 * The terminal list reply. The constructor starts with an empty list, so Count works when the
 * reply has no terminals key.
 */
using System.Collections.Generic;

namespace Bravanor.TPAs.PaymentSense
{
    public class TerminalList
    {
        public List<Terminal> Terminals { get; set; }

        public TerminalList()
        {
            Terminals = new List<Terminal>();
        }

        /// <summary>
        /// The fallback GetTerminalList returns on failure; it has no initializer here.
        /// </summary>
        public static TerminalList NullInstance;
    }
}
