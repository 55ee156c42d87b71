/*
 * Registry subkey paths under SOFTWARE; QCrmFileLoger.Create reads LogDir and LogLevel from QAT.
 */
namespace beltavia.MsCrm.Core
{
    public static class QCrmRegKeys
    {
        public static readonly string QAT = @"SOFTWARE\RALNONO Informatik GmbH\q.address for Microsoft CRM";
        public static readonly string IndexingService = @"SOFTWARE\RALNONO Informatik GmbH\q.IndexingService";
    }
}
