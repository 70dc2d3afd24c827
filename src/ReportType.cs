/*
 * Holds one ID-and-name pair, used for report types and categories.
 */
namespace MS_ImportCustomReport
{
    public class ReportType
    {
        public int lngTypeID { get; set; }
        public string strType { get; set; }
    }
}
