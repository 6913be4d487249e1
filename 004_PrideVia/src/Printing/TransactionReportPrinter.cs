/*
 * Turns lists of transaction records into ESC/POS byte streams and sends them to the thermal
 * printer named in the application settings. The two public methods differ only in the builder
 * they hand to Print. Print checks the settings, builds the bytes with a fresh EPSON emitter,
 * sends them and logs the outcome, turning any exception into a false return. Each builder
 * collects command chunks in a list that Header starts, adds body and totals lines and a partial
 * cut, then joins everything into one array. Amounts are integer cents, and lines for zero amounts
 * are left out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using PrideVia.Data;
using PrideVia.Properties;
using Microsoft.Extensions.Logging;

namespace PrideVia.Printing
{
    /// <summary>
    /// Imprime listagens e relatórios de transações na impressora térmica configurada.
    /// </summary>
    public sealed class TransactionReportPrinter
    {
        private readonly ILogger<TransactionReportPrinter> _logger;

        public TransactionReportPrinter(ILogger<TransactionReportPrinter> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Há uma impressora configurada e a impressão de tickets está ativa.
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Both settings are read on every call, so a change to them applies from the next
                // print.
                return App.Default.print_tickets
                    && !string.IsNullOrWhiteSpace(App.Default.printer_name);
            }
        }

        /// <summary>Listagem de transações, transação a transação.</summary>
        public bool PrintListing(string title,
            IReadOnlyList<string> headingLines,
            IReadOnlyList<TransactionLog> items)
        {
            return Print(title, e => BuildListing(e, headingLines, items));
        }

        /// <summary>Relatório: totais globais + agrupamentos por operação e por empregado.</summary>
        public bool PrintReport(string title,
            IReadOnlyList<string> headingLines,
            IReadOnlyList<TransactionLog> items)
        {
            return Print(title, e => BuildReport(e, headingLines, items));
        }

        private bool Print(string title, System.Func<EPSON, byte[]> build)
        {
            try
            {
                // This check sits inside the try, so an error while reading the settings also ends
                // in a logged false.
                if (!Enabled)
                {
                    _logger.LogInformation("Ticket printing disabled, skipping document '{Title}'", title);
                    return false;
                }

                var printer = App.Default.printer_name;
                // A new emitter is built for each document, so no style or alignment state carries
                // over from an earlier print.
                var data = build(new EPSON());

                if (EscPos.Send(printer, data))
                {
                    _logger.LogInformation("Document '{Title}' printed on '{Printer}' ({Bytes} bytes)",
                        title, printer, data.Length);
                    return true;
                }

                // The Win32 error code is read immediately after the failed send, so no later call
                // can overwrite it first.
                _logger.LogError("Failed to print document '{Title}' on '{Printer}' (Win32 error {Error})",
                    title, printer, Marshal.GetLastWin32Error());
                return false;
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "Error printing document '{Title}'", title);
                return false;
            }
        }

        private static byte[] BuildListing(EPSON e,
            IReadOnlyList<string> headingLines,
            IReadOnlyList<TransactionLog> items)
        {
            var chunks = Header(e, headingLines);

            if (items.Count == 0)
            {
                // With an empty list the totals block still follows, showing a count of 0 and no
                // amount lines, because every sum is zero.
                chunks.Add(e.PrintLine(EscPos.Ascii(LocalizedText.Get("ReportNoData", "Sem transações."))));
            }
            else
            {
                // Items are ordered oldest first by their UTC timestamp, and the time is printed
                // converted to local time.
                foreach (var item in items.OrderBy(i => i.TimestampUtc))
                {
                    chunks.Add(e.SetStyles(PrintStyle.Bold));
                    // The bold line shows the date on the left and the operation label on the
                    // right; the style is reset straight afterwards.
                    chunks.Add(e.PrintLine(EscPos.TwoColumns(
                        item.TimestampUtc.ToLocalTime().ToString("dd/MM/yyyy HH:mm"),
                        TransactionDisplay.OperationLabel(item.Operation))));
                    chunks.Add(e.SetStyles(PrintStyle.None));
                    chunks.Add(e.PrintLine(EscPos.Ascii(
                        "  " + TransactionDisplay.EmployeeLabel(item.EmployeeId, item.EmployeeName))));

                    AddAmountLines(e, chunks, item.DepositedCents, item.DispensedCents, item.CollectedCents);

                    // SafeDetails receives FormatAmount as its formatter, and each pair it returns
                    // prints as an indented label and its value.
                    foreach (var detail in TransactionDisplay.SafeDetails(item, EscPos.FormatAmount))
                    {
                        chunks.Add(e.PrintLine(EscPos.TwoColumns(
                            "    " + detail.Item1 + ":", detail.Item2)));
                    }

                    if (!item.Success)
                    {
                        // A failed item shows ResultText if set, otherwise Result, otherwise an
                        // empty message after the marker.
                        chunks.Add(e.PrintLine(EscPos.Ascii("  ! " + (item.ResultText ?? item.Result ?? string.Empty))));
                    }

                    chunks.Add(e.PrintLine(string.Empty));
                }
            }

            AddTotals(e, chunks, LocalizedText.Get("ReportTotals", "Totais"), items);
            // Four lines are fed before the partial cut.
            chunks.Add(e.PartialCutAfterFeed(4));

            return ByteSplicer.Combine(chunks.ToArray());
        }

        private static byte[] BuildReport(EPSON e,
            IReadOnlyList<string> headingLines,
            IReadOnlyList<TransactionLog> items)
        {
            var chunks = Header(e, headingLines);

            // Without data the group sections are skipped entirely and only the grand-total block
            // is printed.
            if (items.Count == 0)
            {
                chunks.Add(e.PrintLine(EscPos.Ascii(LocalizedText.Get("ReportNoData", "Sem transações."))));
                AddTotals(e, chunks, LocalizedText.Get("ReportGrandTotal", "Total geral"), items);
                chunks.Add(e.PartialCutAfterFeed(4));
                return ByteSplicer.Combine(chunks.ToArray());
            }

            // Por operação
            chunks.Add(e.SetStyles(PrintStyle.Bold));
            chunks.Add(e.PrintLine(EscPos.Ascii(
                LocalizedText.Get("ReportByOperation", "Por operação").ToUpperInvariant())));
            chunks.Add(e.SetStyles(PrintStyle.None));

            // Groups follow their order in AllOperations. Operations not in that list all get
            // int.MaxValue and, because OrderBy is stable, keep their first-appearance order.
            foreach (var group in items
                .GroupBy(i => i.Operation)
                .OrderBy(g => IndexOfOperation(g.Key)))
            {
                // The caption adds the group size, e.g. the label followed by " (3)" when three
                // records share that operation.
                AddGroup(e, chunks,
                    TransactionDisplay.OperationLabel(group.Key) + " (" + group.Count() + ")",
                    group);
            }

            chunks.Add(e.PrintLine(EscPos.Separator()));

            // Por empregado
            chunks.Add(e.SetStyles(PrintStyle.Bold));
            chunks.Add(e.PrintLine(EscPos.Ascii(
                LocalizedText.Get("ReportByEmployee", "Por empregado").ToUpperInvariant())));
            chunks.Add(e.SetStyles(PrintStyle.None));

            // Grouping uses the display label rather than the id, so employees whose labels are
            // identical are merged. Groups are sorted alphabetically, ignoring case, by the
            // current culture.
            foreach (var group in items
                .GroupBy(i => TransactionDisplay.EmployeeLabel(i.EmployeeId, i.EmployeeName))
                .OrderBy(g => g.Key, System.StringComparer.CurrentCultureIgnoreCase))
            {
                AddGroup(e, chunks,
                    group.Key + " (" + group.Count() + ")",
                    group);
            }

            chunks.Add(e.PrintLine(EscPos.Separator()));

            AddTotals(e, chunks, LocalizedText.Get("ReportGrandTotal", "Total geral"), items);
            chunks.Add(e.PartialCutAfterFeed(4));

            return ByteSplicer.Combine(chunks.ToArray());
        }

        private static List<byte[]> Header(EPSON e, IReadOnlyList<string> headingLines)
        {
            // The large bold banner is centered, then the style is reset and left alignment
            // restored, so heading lines and everything after them print normally.
            var chunks = new List<byte[]>
            {
                e.CenterAlign(),
                e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleHeight | PrintStyle.DoubleWidth),
                e.PrintLine("SOLNEREN"),
                e.SetStyles(PrintStyle.None),
                e.LeftAlign(),
                e.PrintLine(EscPos.Separator()),
            };

            foreach (var line in headingLines)
            {
                chunks.Add(e.PrintLine(EscPos.Ascii(line)));
            }

            chunks.Add(e.PrintLine(EscPos.Separator()));
            return chunks;
        }

        private static void AddGroup(EPSON e, List<byte[]> chunks, string caption, IEnumerable<TransactionLog> group)
        {
            // The group is materialized once, so the three sums below do not each enumerate the
            // grouping again.
            var list = group.ToList();

            chunks.Add(e.SetStyles(PrintStyle.Bold));
            chunks.Add(e.PrintLine(EscPos.Ascii(caption)));
            chunks.Add(e.SetStyles(PrintStyle.None));

            AddAmountLines(e, chunks,
                list.Sum(i => i.DepositedCents),
                list.Sum(i => i.DispensedCents),
                list.Sum(i => i.CollectedCents));
        }

        private static void AddTotals(EPSON e, List<byte[]> chunks, string caption, IReadOnlyList<TransactionLog> items)
        {
            chunks.Add(e.PrintLine(EscPos.Separator()));

            chunks.Add(e.SetStyles(PrintStyle.Bold));
            // The caption sits on the left and the number of transactions on the right.
            chunks.Add(e.PrintLine(EscPos.TwoColumns(caption + ":", items.Count.ToString())));
            chunks.Add(e.SetStyles(PrintStyle.None));

            // LINQ's int Sum throws OverflowException on overflow; Print catches it and returns
            // false.
            AddAmountLines(e, chunks,
                items.Sum(i => i.DepositedCents),
                items.Sum(i => i.DispensedCents),
                items.Sum(i => i.CollectedCents));
        }

        /// <summary>Linhas dos montantes que façam parte da operação (omitidas quando zero).</summary>
        private static void AddAmountLines(EPSON e, List<byte[]> chunks, int deposited, int dispensed, int collected)
        {
            // Only zero is skipped; negative amounts are still printed.
            if (deposited != 0)
            {
                chunks.Add(e.PrintLine(EscPos.TwoColumns(
                    "  " + LocalizedText.Get("TicketDeposited", "Depositado") + ":",
                    EscPos.FormatAmount(deposited))));
            }

            if (dispensed != 0)
            {
                chunks.Add(e.PrintLine(EscPos.TwoColumns(
                    "  " + LocalizedText.Get("TicketDispensed", "Dispensado") + ":",
                    EscPos.FormatAmount(dispensed))));
            }

            if (collected != 0)
            {
                chunks.Add(e.PrintLine(EscPos.TwoColumns(
                    "  " + LocalizedText.Get("TicketCollected", "Recolhido") + ":",
                    EscPos.FormatAmount(collected))));
            }
        }

        /// <summary>Posição da operação em AllOperations; desconhecidas ao fim.</summary>
        private static int IndexOfOperation(string operation)
        {
            for (var i = 0; i < TransactionDisplay.AllOperations.Count; i++)
            {
                if (TransactionDisplay.AllOperations[i] == operation)
                {
                    return i;
                }
            }

            // int.MaxValue makes unknown operations sort after every listed one.
            return int.MaxValue;
        }
    }
}
