/*
 * A report request body that holds only the report type, such as "END_OF_DAY".
 */
using System;

namespace Bravanor.TPAs.PaymentSense
{
    public class Report
    {
        public Report(String reportType) { this.ReportType = reportType; }
        public String ReportType { get; set; }
    }
}
