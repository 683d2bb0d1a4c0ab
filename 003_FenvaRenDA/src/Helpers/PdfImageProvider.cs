using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using System.Collections.Generic;
using System.Linq;

namespace FenvaRen.DA.Helpers
{
    public class PdfImageProvider : IImageProvider
    {
        private iTextSharp.text.Document MainDoc;

        public PdfImageProvider(iTextSharp.text.Document doc)
        {
            MainDoc = doc;
        }

        Image IImageProvider.GetImage(string src, System.util.INullValueDictionary<string, string> attrs, ChainedProperties chain, IDocListener doc)
        {
            var img = iTextSharp.text.Image.GetInstance(src);

            if (img == null)
                return null;

            float pageWidth = MainDoc.PageSize.Width - (MainDoc.LeftMargin + MainDoc.RightMargin);
            float pageHeight = MainDoc.PageSize.Height - (MainDoc.TopMargin + MainDoc.BottomMargin);

            int width, height;
            var gotIt = false;

            // if there is no attribute, the image can't be resized from it
            var totalNumAttrs = attrs.Count();
            if (totalNumAttrs > 0)
            {
                // check if there is scaling applied through the style attribute
                var attrStyle = attrs.FirstOrDefault(c => c.Key == "style");
                if (attrStyle.Key != null)
                {
                    var val = attrStyle.Value;
                    // each value ends at the first "px;" after its name; a missing one is not read
                    var indexOfHeight = val.IndexOf("height: ") + 8; // length of "height: "
                    var heightPx = indexOfHeight < 8 ? -1 : val.IndexOf("px;", indexOfHeight);
                    gotIt = int.TryParse(heightPx < 0 ? "" : val.Substring(indexOfHeight, heightPx - indexOfHeight), out height);

                    if (gotIt)
                    {
                        // the width may stand before or after the height
                        var indexOfWidth = val.IndexOf("width: ") + 7; // length of "width: "
                        var widthPx = indexOfWidth < 7 ? -1 : val.IndexOf("px;", indexOfWidth);

                        gotIt = int.TryParse(widthPx < 0 ? "" : val.Substring(indexOfWidth, widthPx - indexOfWidth), out width);

                        // use the styled size when it fits the page, otherwise fit the image to the page
                        if (gotIt && height < pageHeight && width < pageWidth)
                        {
                            img.ScaleToFit(width, height);
                        }
                        else if (img.Width > pageWidth || img.Height > pageHeight) // image is too big for page
                        {
                            img.ScaleToFit(pageWidth, pageHeight);
                        }
                    }
                }
            }

            // no styled dimensions were found
            if (!gotIt)
            {
                if (img.Width > pageWidth || img.Height > pageHeight) // image is too big for page
                {
                    img.ScaleToFit(pageWidth, pageHeight);
                }
            }
            
            return img;
        }
    }
}
