/*
 * Contract for a paged list of reports, a paged result for a single report, and a report's blob.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IReportService
    {
        Reports GetReports(int start, int limit);
        ReportResult GetReport(int id, int start, int limit);
        ReportResult GetReportBlob(int id);
    }
}
