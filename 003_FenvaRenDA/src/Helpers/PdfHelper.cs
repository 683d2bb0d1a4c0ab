using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows;

using FenvaRen.DA.DataClasses;

using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;

using Microsoft.Win32;

namespace FenvaRen.DA.Helpers {
    public class PdfHelper {
        /// <summary>
        /// Builds the PDF in memory and asks for a save location only after the document is
        /// complete. A failure leaves no file and shows its message.
        /// </summary>
        public static void GeneratePDF(ExportToPdfModel model)
        {
            try {

                var document = new Document();
                var memoryStream = new MemoryStream();
                var pdfWriter = PdfWriter.GetInstance(document, memoryStream);

                //adding user informator to page events
                var userName = App.CurrentUser.UserInfo.Name + " " + App.CurrentUser.UserInfo.Surname;
                // The page event is set before any content, so every page ends with the footer.
                pdfWriter.PageEvent = new ITextEvents(userName);
                document.Open();

                //provera selekcovanog html-a za ansertovanje prelaza ako je selektovan p ili h3 tag
                var contentText = model.ReportContent.Replace(@"<p>", @"<br/><p>");
                // Only opening tags are matched, so each heading and image starts on a new line in
                // the parsed output.
                contentText = contentText.Replace("<h3", @"<br/><h3");
                contentText = contentText.Replace("<h4", @"<br/><h4");
                contentText = contentText.Replace("<img", @"<br/><img");
                
                //ukloniti linkove ako je parcijalni export markup-a 
                if (model.FromContent != "false") {
                    // The regex removes a whole anchor with its inner text and also matches nested
                    // tags inside it, so links in a partial export leave no text behind. The loop
                    // repeats until no "<a href" remains, because one pass may leave anchors that
                    // the pattern did not match, or until a pass removes nothing, as with an anchor
                    // that is never closed.
                    string previousText = null;
                    while (contentText.Contains("<a href") && contentText != previousText) {                        
                        previousText = contentText;
                        contentText = Regex.Replace(contentText, @"<a\b[^>]+>([^<]*(?:(?!</a)<[^<]*)*)</a>", "");
                    }
                }

                //adding images in html
                var htmlContext = new System.util.NullValueDictionary<string, object>();
                // HTMLWorker looks up "img_provider" in this map to resolve image sources while
                // parsing.
                htmlContext.Add("img_provider", new PdfImageProvider(document));

                //parsiranje tekstualnog sadrzaja u pdf elemente
                var elements = HtmlWorker.ParseToList(new StringReader(contentText), null, htmlContext);
                

                //adding content to pdf doc.
                for (int i = 0; i < elements.Count; i++) {
                    document.Add(elements[i]);                   
                }

                //closing document
                document.Close();

                //getting information from memory stream
                var bytes = memoryStream.ToArray();
                var saveFileDialog = new SaveFileDialog {
                    Filter = "PDF Files|*.pdf",
                    DefaultExt = "*.pdf"
                };

                //saving process
                if (saveFileDialog.ShowDialog() == true) {
                    // An IOException is reported here; other write errors fall through to the outer
                    // catch, which reports them too.
                    try {
                        File.WriteAllBytes(saveFileDialog.FileName, bytes);
                    } catch (IOException exp) {
                        MessageBox.Show(exp.Message, "File Error");
                    }
                }

            } catch (Exception exp) {
                MessageBox.Show(exp.Message, "Error");
            }
        }
    }
}
