/*
 * An iTextSharp page event that writes a two-line licence footer at the bottom left of every page
 * as the page ends. The footer names the licensee passed to the constructor and the print time.
 */
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.DataClasses;
using iTextSharp.text.pdf;
using System;

namespace FenvaRen.DA.Helpers
{
    public class ITextEvents : PdfPageEventHelper
    {
        private string _printTime;
        private readonly string _fullName;

        public ITextEvents(string fullName)
        {
            _fullName = fullName;
        }

        public override void OnEndPage(PdfWriter writer, iTextSharp.text.Document document)
        {
            var currentCulture = ApplicationSettingUtils.Get(ApplicationSettingsKeys.SelectedCulture);
            // en-US gets a 12-hour clock with AM/PM and fr a 24-hour clock; for any other culture
            // _printTime keeps its earlier value, which is null before the first match and then
            // formats as empty text.
            if (currentCulture == "en-US")
            {
                _printTime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
            }
            else if (currentCulture == "fr")
            {
                _printTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            var footerText1 = string.Format(LanguageResourcesManager.Instance.LicensedForSoldBy_FooterText, _fullName, _printTime);
            var footerText2 = LanguageResourcesManager.Instance.FairUseLicenseOnly;


            var cb1 = writer.DirectContent;
            cb1.BeginText();
            // Both lines use Times Roman with CP1252 encoding at 10 points; the second line sits
            // 12 points below the first, which is at the bottom margin.
            cb1.SetFontAndSize(BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, false), 10);
            cb1.SetTextMatrix(document.LeftMargin, document.BottomMargin);
            cb1.ShowText(footerText1);
            cb1.EndText();

            var cb2 = writer.DirectContent;
            cb2.BeginText();
            cb2.SetFontAndSize(BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, false), 10);
            cb2.SetTextMatrix(document.LeftMargin, document.BottomMargin - 12);
            cb2.ShowText(footerText2);
            cb2.EndText();
        }
    }
}
