/*
 * Writes an XML layout template as a PDF into the given stream through SkiaSharp's PDF document,
 * drawing with SKNGraphics at its default ScaleFactor of 1 so sizes stay in page units. A root
 * named Page takes the paging route: the processor first lays the template out on a throwaway
 * one-pixel bitmap to count pages, then renders each page in turn. Any other root is rendered as
 * one flow, measured first when no height is given and shifted by a per-page offset. Both routes
 * write Paging.Total and Paging.Current into the caller's bindings dictionary, which must
 * therefore be writable.
 */
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'XmlNode.SelectSingleNode(string)' is unsupported on: 'ios'

namespace PrisaRix.Templates
{
    public class PDFGenerator
    {


        public Thickness PageMargin { get; set; }


        public NSize PageSize { get; set; }  //dimensions size in points unit

        /// <summary>
        /// Default page size for the parameterless constructor, in points.
        /// </summary>
        public static NSize A4PageSize = new NSize(840, 1188); //dimensions size in points unit

        public PDFGenerator()
        {
            // Margins shrink the layout area only in the single-flow route; this constructor
            // leaves no bottom margin, while the sized one keeps 30.
            PageMargin = new Thickness { Left = 15, Right = 15, Top = 30, Bottom = 0 };
            PageSize = A4PageSize;
        }


        public PDFGenerator(NSize pageSize)
        {

            PageMargin = new Thickness { Left = 15, Right = 15, Top = 30, Bottom = 30 };
            PageSize = pageSize;
        }



        public void Generate(string xmlTemplate, Dictionary<string, object> bindings, IResourceResolver resourceResolver, Stream pdfStream)
        {

            XElement root = XElement.Parse(xmlTemplate);
            XamlProcessor processor = new XamlProcessor();
            processor.SetBindings(bindings);
            var width = this.PageSize.Width;
            var height = this.PageSize.Height;

            var xamlProcessorParams = new XamlProcessorParams
            {
                RenderRegion = new NRectangle(0, 0, width, height),
                PreRender = true,
                ResourceResolver = resourceResolver
            };

            // Check whether the root is a page, this mean whether we need paging for this layout
            if (root.Name == "Page")
            {
                // PrepareXmlPaging must run before ProcessXmlWithPaging: it fills TotalPages,
                // which sets both Paging.Total and the page loop count.
                using (var bitmap = new SKBitmap((int)width, 1, false))
                {
                    using (var canvas = new SKCanvas(bitmap))
                    {
                        using (var grph = new SKNGraphics(canvas))
                        {
                            processor.PrepareXmlPaging(root, grph, new NSize(width, height));
                            bindings["Paging.Total"] = processor.TotalPages;
                        }
                    }
                }

                using (var document = SKDocument.CreatePdf(pdfStream))
                {


                    for (int i = 1; i <= processor.TotalPages; i++)
                    {
                        using (SKCanvas canvas = document.BeginPage((float)width, (float)height))
                        {

                            using (var grph = new SKNGraphics(canvas))
                            {
                                // Written before each page is processed, so the page-number
                                // binding matches the page being drawn.
                                bindings["Paging.Current"] = i.ToString();

                                processor.ProcessXmlWithPaging(grph, new NSize(width, height), i);

                            }
                        }
                        // The page is ended after the using block has disposed its canvas.
                        document.EndPage();
                    }
                }

            }
            else //There is only one page
            {
                using (var document = SKDocument.CreatePdf(pdfStream))
                {
                    NSize xmlSize = new NSize();

                    //Check if the provided heigth only describes the visible page
                    if (height <= 0)
                    {
                        // Measuring pass as in BitmapGenerator: unbounded height and 50 extra
                        // units when content is found; the result becomes the page height, so the
                        // whole flow fits on one tall page.
                        using (var bitmap = new SKBitmap((int)width, 1, false))
                        {
                            using (var canvas = new SKCanvas(bitmap))
                            {
                                using (var grph = new SKNGraphics(canvas))
                                {
                                    xmlSize = processor.ProcessXml(root, grph, new NRectangle(0, 0, width, float.MaxValue).Srink(PageMargin), xamlProcessorParams);
                                    if (xmlSize.Height > 0)
                                        xmlSize.Height += 50;

                                    height = xmlSize.Height;
                                }
                            }
                        }

                        xamlProcessorParams.IsPrerenderedXML = true;
                        xamlProcessorParams.PreRender = false;
                    }
                    else
                    {
                        xamlProcessorParams.PreRender = false;
                    }

                    bindings["Paging.Total"] = processor.TotalPages;

                    int page = 1;

                    float offset = 0;
                    // With height above zero the body runs once, since after the first page offset
                    // equals height; every page is width by height.
                    while (offset < height || offset == 0) //While there is still something to draw
                    {

                        using (SKCanvas canvas = document.BeginPage((float)width, (float)height))
                        {
                            try
                            {

                                bindings["Paging.Current"] = page.ToString();
                                using (var grph = new SKNGraphics(canvas))
                                {
                                    // Translating by -offset moves the slice that starts at offset
                                    // to the page top, and RenderRegion tells the processor which
                                    // slice is drawn, with 10 units to spare.
                                    canvas.Save();
                                    canvas.Translate(0, offset * -1);

                                    xamlProcessorParams.RenderRegion = new NRectangle(0,offset,width,offset+height+10);
                                    processor.ProcessXml(root, grph, new NRectangle(0, 0, width, height).Srink(PageMargin), xamlProcessorParams);
                                    canvas.Restore();

                                    offset += height;
                                }
                                document.EndPage();
                            }
                            catch (Exception)
                            {
                                // Abort discards the partly written document before the exception
                                // propagates.
                                document.Abort();
                                throw;
                            }
                        }
                    }
                    // Close finishes the PDF into the stream.
                    document.Close();




                }



            }
        }
    }
}
