/*
 * Prints a one-line Portuguese status for a local printer. Main passes the first argument to
 * GetStatus, which opens the local print server, fetches the named queue, and collects a phrase
 * for each status flag that is set. It returns "ok" when no phrase was collected, otherwise one
 * sentence joining them, and any exception becomes its message text.
 */
using System;
using System.Collections.Generic;
using System.Printing;

namespace PrinterStatus
{
    class Program
    {
        public static string GetStatus(string printerName)
        {
            try
            {
                LocalPrintServer printServer = new LocalPrintServer();
                PrintQueue printer = printServer.GetPrintQueue(printerName);

                var results = new List<string>();

                if (printer.IsOffline) results.Add("está offline");
                if (printer.HasPaperProblem) results.Add("está com problema no papel");
                // HasToner is negated, so this phrase is added when toner is absent, unlike the
                // other checks.
                if (!printer.HasToner) results.Add("está sem toner");
                if (printer.IsDoorOpened) results.Add("está com a porta aberta");
                if (printer.IsInError) results.Add("está com erro");
                if (printer.IsNotAvailable) results.Add("não está disponível");
                if (printer.IsOutOfMemory) results.Add("está com erro 'Out of Memory'");
                if (printer.IsOutOfPaper) results.Add("está sem papel");
                if (printer.IsPaperJammed) results.Add("está com papel encravado");
                if (printer.IsPaused) results.Add("está em pausa");
                if (printer.IsTonerLow) results.Add("está com pouco toner");
                if (printer.NeedUserIntervention) results.Add("necessita de intervenção manual");

                printer.Dispose();
                printServer.Dispose();

                // Example: with IsOffline and IsPaused set for printer "P1", the result is "A
                // impressora P1 está offline, está em pausa".
                if (results.Count == 0) return "ok";
                else return $"A impressora {printerName} {string.Join(", ", results)}";
            }
            catch (Exception e)
            {
                // The message is returned in place of a status, so a caller gets errors and
                // reports as the same kind of string.
                return e.Message;
            }
        }

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: PrinterStatus.exe <printer name>");
                return;
            }
            // Only args[0] is used, so a printer name containing spaces must be quoted on the
            // command line.
            Console.WriteLine(GetStatus(args[0]));
        }
    }
}
