/*
 * Writes a PDF of many pages with the ITextEvents page handler and reads each page's content
 * stream back as text. The tests check that every page carries the licence footer in the wording
 * and time format of the selected culture. A separate theory checks how PdfImageProvider sizes an
 * image from its inline style.
 */
using FenvaRen.DA;
using FenvaRen.DA.Core.DAL.Models;
using FenvaRen.DA.Helpers;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace FenvaRen.Tests
{
    /// <summary>
    /// The exported PDF: its footer, in the language and time format of the selected culture, and
    /// its images, sized from their style.
    /// </summary>
    public class PdfFooterTests
    {
        private static string[] ExportPages(string fullName)
        {
            var document = new Document();
            var stream = new MemoryStream();
            var writer = PdfWriter.GetInstance(document, stream);
            writer.PageEvent = new ITextEvents(fullName);
            document.Open();
            // 120 paragraphs overflow the first page, so the footer is checked on later pages too;
            // the French test asserts that there is more than one page.
            for (int i = 0; i < 120; i++)
            {
                document.Add(new Paragraph("Mitochondria are the power house of the cell. " + i));
            }
            document.Close();

            var reader = new PdfReader(stream.ToArray());
            var pages = new string[reader.NumberOfPages];
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                // Each page's raw content stream is read as Windows-1252 text. The assertions
                // search these strings, not extracted text.
                pages[page - 1] = Encoding.GetEncoding(1252).GetString(reader.GetPageContent(page));
            }
            return pages;
        }

        [DatabaseFact]
        public void EveryPageCarriesTheLicenceFooterOfTheSelectedCulture()
        {
            TestDatabase.Create();
            try
            {
                // Both the stored setting and the loaded texts are switched to French. The English
                // test sets only the setting and relies on the texts already being English.
                ApplicationSettingUtils.Set(ApplicationSettingsKeys.SelectedCulture, "fr");
                LanguageResourcesManager.Instance.Update("fr");

                var pages = ExportPages("Ana Horvat");

                Assert.True(pages.Length > 1);
                foreach (var page in pages)
                {
                    Assert.Contains("Autorisé pour Ana Horvat, vendu par ZENRATOR le ", page);
                    Assert.Contains("Licence d'utilisation", page);
                    // The French time is expected to have no AM or PM suffix.
                    Assert.DoesNotContain(" AM.", page);
                    Assert.DoesNotContain(" PM.", page);
                }
            }
            finally
            {
                LanguageResourcesManager.Instance.Update("en-US");
            }
        }

        [DatabaseFact]
        public void EnglishFooterShowsTheTimeWithAmOrPm()
        {
            TestDatabase.Create();
            ApplicationSettingUtils.Set(ApplicationSettingsKeys.SelectedCulture, "en-US");

            var page = ExportPages("Ana Horvat")[0];

            Assert.Contains("Licensed for Ana Horvat, Sold by ZENRATOR on ", page);
            // Expects a yyyy-MM-dd date, then a two-digit hour with AM or PM, followed by a full
            // stop.
            Assert.Matches(@"on \d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} [AP]M\.", page);
            Assert.Contains("Fair use license only", page);
        }

        [Theory]
        [InlineData("width: 40px; height: 20px;")]
        [InlineData("width: 40px;")]
        public void ImageTakesItsStyledSizeWithWidthFirstOrNoHeight(string style)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg=="));
            var attributes = new System.util.NullValueDictionary<string, string>();
            attributes.Add("style", style);

            // GetImage is called through iTextSharp's IImageProvider interface, and the attributes
            // dictionary carries only the style.
            var image = ((IImageProvider)new PdfImageProvider(new Document())).GetImage(path, attributes, null, null);

            // A styled height of 20px gives a ScaledHeight of 20. With a width alone the test
            // expects 1.
            Assert.Equal(style.Contains("height") ? 20f : 1f, image.ScaledHeight);
        }
    }
}
