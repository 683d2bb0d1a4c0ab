/*
 * Carries a report's content, title and a from field for PDF export; AllowHtml lets MVC request
 * validation accept markup in each.
 */
using System.Web.Mvc;

namespace FenvaRen.DA.DataClasses
{
    public class ExportToPdfModel
    {
        [AllowHtml]
        public string ReportContent { get; set; }
        [AllowHtml]
        public string ReportTitle { get; set; }
        [AllowHtml]
        public string FromContent { get; set; }
    }
}
