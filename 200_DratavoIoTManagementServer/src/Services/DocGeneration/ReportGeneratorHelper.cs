/*
 * Turns a report generator's output into a download stream and file name, choosing plain CSV,
 * zipped CSV or PDF from the document type and zip flag.
 */
using System.Text;
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services.DocGeneration
{
    public class ReportGeneratorHelper
    {
        public static (Stream reportStream, string downloadFileName) ExportReportToStream(IReportGenerator reportGenerator,
            DocType docType, string fileName, bool isZipped = false)
        {
            Stream reportStream;
            string downloadFileName;
            // Plain CSV is used only when isZipped is false, so fileName "r" gives "r.csv"; CSV
            // with isZipped true goes to the zip branch.
            if (docType == DocType.CSV && !isZipped)
            {
                var generatedReport = reportGenerator.GetCSVReport();
                reportStream = new MemoryStream(Encoding.UTF8.GetBytes(generatedReport));
                downloadFileName = fileName + ".csv";
            }
            else if ((docType == DocType.CSV && isZipped) || docType == DocType.Zip)
            {
                // DocType.Zip ignores isZipped, and fileName "r" passes "r.csv" to the zip call
                // and downloads as "r.zip".
                reportStream = reportGenerator.GetCSVReport().ZipStringToStream($"{fileName}.csv");
                downloadFileName = fileName + ".zip";
            }
            else if (docType == DocType.PDF)
            {
                // isZipped has no effect on PDF output.
                reportStream = reportGenerator.GetPDFReport();
                downloadFileName = fileName + ".pdf";
            }
            else
            {
                // Any document type other than CSV, Zip or PDF ends here.
                throw new InvalidArgumentException(ErrorCode.InvalidType, "Invalid document type");
            }
            return (reportStream, downloadFileName);
        }
    }
}
