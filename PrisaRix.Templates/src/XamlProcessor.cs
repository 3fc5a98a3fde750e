/*
 * Lays out and draws an XML layout tree onto an IGraphics surface and reports the size each
 * element occupies. XML strings are parsed to XElement and handed to DrawXElement. DrawXElement
 * applies margins and pushes inherited attributes (BindingContext, Culture, FontSize, Font) onto a
 * shared list. It then dispatches on the element's local name to a Draw method and pops what it
 * pushed, so nested elements see their ancestors' values. Paging runs in two phases:
 * PrepareXmlPaging prerenders the content, stamping a RenderArea attribute on elements and storing
 * header and footer sizes and a page count in pagingInfo. ProcessXmlWithPaging then draws one page
 * by translating the surface and skipping stack children outside that page's region.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PrisaRix.Templates
{
    /// <summary>
    /// Keeps per-render state in fields (inheritedAttributes, processorParams, pagingInfo,
    /// renderRegionYReset) that every Draw method reads or changes, so calls on one instance affect
    /// each other; CalculateSize measures with a separate instance to leave this one's state alone.
    /// </summary>
    public class XamlProcessor
    {
        /// <summary>
        /// Values that text, source and list bindings are resolved against; starts empty and is
        /// replaced by SetBindings, which rejects null.
        /// </summary>
        protected IDictionary<string, object> bindings;
        /// <summary>
        /// Set by DrawStack once it has translated the surface down by PagingMargin for the first
        /// in-region child, and cleared at the start of each ProcessXml call, so that translation
        /// happens at most once per call.
        /// </summary>
        public bool renderRegionYReset;

        /// <summary>
        /// Stack of attributes that descendants fall back on; DrawXElement pushes onto it and trims
        /// it back to its entry count before returning, and lookups such as Culture use FindLast so
        /// the innermost value wins.
        /// </summary>
        private List<XAttribute> inheritedAttributes;
        /// <summary>
        /// Parameters of the current render; the XElement ProcessXml overload replaces this object
        /// on every call, and Draw methods read PreRender, IsPrerenderedXML, RenderRegion,
        /// PagingMargin and ResourceResolver from it.
        /// </summary>
        protected XamlProcessorParams processorParams;

        /// <summary>
        /// Zero until PrepareXmlPaging has stored a PagingPrerenderInfo.
        /// </summary>
        public int TotalPages => pagingInfo?.TotalPages ?? 0;

        /// <summary>
        /// Written by PrepareXmlPaging and required by ProcessXmlWithPaging, which throws if it is
        /// still null.
        /// </summary>
        private PagingPrerenderInfo pagingInfo;

        public bool ShowRuler { get; set; }

        public string LastError { get; set; }

        /// <summary>
        /// Resolves plain and responsive attributes; its ScreenSize, exposed through the property
        /// below, selects which responsive variant applies.
        /// </summary>
        protected AttributeHelper AttributeHelper;
        public ScreenSizes ScreenSize
        {
            get { return AttributeHelper.ScreenSize; }
            set { AttributeHelper.ScreenSize = value; }
        }
        /// <summary>
        /// Hex colour computed once and used for grid lines and box borders.
        /// </summary>
        private string BlackColor = ColorHelper.ToHexColor("black");

        /// <summary>
        /// Multiplies every margin value parsed in GetRectWithMargin and is passed to grid cell
        /// sizing; 1 leaves sizes as written.
        /// </summary>
        public float ScaleFactor { get; set; } = 1;

        public XamlProcessor()
        {
            inheritedAttributes = new List<XAttribute>();
            bindings = new Dictionary<string, object>();
            processorParams = new XamlProcessorParams();
            AttributeHelper = new AttributeHelper();
            // Responsive attributes resolve for the SM screen size unless the caller changes it.
            ScreenSize = ScreenSizes.SM;
        }

        /// <summary>
        /// Parses the string and delegates to the XElement overload, returning the parsed root
        /// (with any RenderArea or Grid.Cells additions made during prerendering) and the occupied
        /// size through lastSize. Null input and strings shorter than 10 characters return null
        /// with an empty size.
        /// </summary>
        public virtual XElement ProcessXml(string xml, IGraphics graphics, NRectangle rectangle, out NSize lastSize, XamlProcessorParams processorParams = null)
        {
            LastError = null;
            renderRegionYReset = false;
            // The XElement overload replaces the field with its own params and copies ShowRuler
            // again, so this assignment only affects the object that is discarded there.
            this.processorParams.DrawRuler = ShowRuler;

            lastSize = new NSize();
            if (xml == null || xml.Length < 10) { return null; }

            try
            {
                XElement root = XElement.Parse(xml);
                lastSize = ProcessXml(root, graphics, rectangle, processorParams);
                return root;
            }
            catch (Exception)
            {
                // Malformed XML is signalled visually with a red frame 5 units thick over the
                // target rectangle; LastError stays null on this path.
                graphics.DrawRectangle(rectangle, ColorHelper.ToHexColor("red"), 5, null, false);
                return null;
            }
        }

        /// <summary>
        /// Stores the params (a new default object when null) in the field before drawing, so every
        /// Draw method in this render sees them. Any exception during drawing is caught: its
        /// message goes to LastError, a red frame is drawn and default(NSize) is returned.
        /// </summary>
        public virtual NSize ProcessXml(XElement root, IGraphics graphics, NRectangle rectangle, XamlProcessorParams processorParams = null)
        {
            LastError = null;
            renderRegionYReset = false;
            if (processorParams == null)
            {
                processorParams = new XamlProcessorParams();
            }
            this.processorParams = processorParams;
            this.processorParams.DrawRuler = ShowRuler;
            try
            {
                // Copies the params' PreRender flag onto the surface for the whole render;
                // CalculateSize and grid auto-sizing flip the same flag temporarily.
                graphics.PreRendering = processorParams.PreRender;
                // OverDraw keeps what is already on the surface, which ProcessXmlWithPaging relies
                // on to paint header and footer over the page content.
                if (!processorParams.OverDraw)
                {
                    graphics.Clear();
                }
                if (processorParams?.DrawRuler == true)
                {
                    // Tick marks and labels are drawn along the top and left edges; the drawing
                    // area is then moved 30 right and 20 down so content does not cover them.
                    DrawRuler(graphics, rectangle);
                    rectangle = rectangle.Move(30, 20);
                }

                if (processorParams != null)
                {
                    if (processorParams.RenderRegion != null)
                    {
                        // Shifts the surface up by the region's top so that part of the content
                        // lands at the top of the page; for example, a region starting at 1400
                        // gives a translation of -1400.
                        graphics.Translate(0, -processorParams.RenderRegion.Value.Top);
                    }
                }
                return DrawXElement(root, graphics, rectangle);
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                graphics.DrawRectangle(rectangle, ColorHelper.ToHexColor("red"), 5, null, false);
                return default;
            }
        }

        /// <summary>
        /// First paging phase: splits a Page root into content, header and footer, measures header
        /// and footer at page width with unbounded height, prerenders the content to stamp
        /// RenderArea on elements, then derives TotalPages from the content height.
        /// </summary>
        public void PrepareXmlPaging(XElement root, IGraphics graphics, NSize pageSize)
        {
            XamlProcessorParams processorParams = new XamlProcessorParams();
            XElement contentXML = null;
            XElement footerXML = null;
            XElement headerXML = null;
            NSize? headerSize = null;
            NSize? footerSize = null;
            bool footerOnlyOnLastPage;

            if (root.Name == "Page")
            {
                // Content is the first child that is either Page.Content or not named "Page.*";
                // First throws InvalidOperationException when there is none.
                contentXML = root.Elements().Where(x => !x.Name.ToString().StartsWith("Page.") || x.Name == "Page.Content").First();
                // Only the first child of Page.Header is used; a missing header throws
                // immediately.
                headerXML = root.Element("Page.Header")?.Elements().First() ?? throw new Exception();
                var footer = root.Element("Page.Footer");
                if (footer != null)
                {
                    footerXML = footer?.Elements().First();
                    footerSize = CalculateSize(footerXML, graphics, new NRectangle(0, 0, pageSize.Width, float.MaxValue), bindings);
                    // The footer's LastPage attribute defaults to false, which puts the footer on
                    // every page.
                    footerOnlyOnLastPage = AttributeHelper.GetBoolAttribute("LastPage", footer, null, false);
                }
                else
                {
                    footerOnlyOnLastPage = true;
                }
                headerSize = CalculateSize(headerXML, graphics, new NRectangle(0, 0, pageSize.Width, float.MaxValue), bindings);
                // A pagingInfo left by an earlier call supplies the header height as PagingMargin
                // for this prerender.
                if (pagingInfo != null)
                {
                    processorParams.PagingMargin = pagingInfo.HeaderSize.Height;
                }
            }
            else
            {
                contentXML = root;
                footerOnlyOnLastPage = true;
            }
            // Content, header, footer and both measured sizes must all be present before paging
            // data is built; each missing piece throws with its own message.
            if (contentXML == null) throw new Exception("No paging content found. Prerender failure");
            if (headerXML == null) throw new Exception("No paging info found. Prerender failure");
            if (footerXML == null) throw new Exception("No paging info found. Prerender failure");
            if (headerSize == null) throw new Exception("No paging header size found. Prerender failure");
            if (footerSize == null) throw new Exception("No paging footer size found. Prerender failure");
            pagingInfo = new PagingPrerenderInfo(contentXML, headerXML, footerXML, headerSize.Value, footerSize.Value)
            {
                FooterOnlyOnLastPage = footerOnlyOnLastPage,
            };

            // PreRender makes DrawXElement stamp RenderArea attributes and makes DrawStack ignore
            // fixed Height, so the recorded areas reflect natural sizes; IsPrerenderedXML false
            // makes stacks draw every child.
            processorParams.PreRender = true;
            processorParams.IsPrerenderedXML = false;
            // The height of the whole content laid out at page width with no height limit; the
            // content tree keeps the RenderArea attributes added here.
            NSize prerenderSize = ProcessXml(pagingInfo.Content, graphics, new NRectangle(0, 0, pageSize.Width, float.MaxValue), processorParams);
            processorParams.PreRender = false;
            if (pagingInfo.FooterOnlyOnLastPage)
            {
                // Usable height per page is what header and footer leave; with page 800, header 60
                // and footer 40 that is 700, and content 1500 high gives Ceiling(2.14) = 3 pages.
                float pageRealSize = pageSize.Height - pagingInfo.HeaderSize.Height - pagingInfo.FooterSize.Height;
                int totalPages = (int)Math.Ceiling(prerenderSize.Height / pageRealSize);
                pagingInfo.TotalPages = totalPages;
            }
            else
            {
                // Same rounding up done by hand: 1500 / 700 = 2.142..., its fractional part
                // 0.142... is topped up by 0.857... to reach 3.0, which the cast keeps as 3.
                float totalPages = prerenderSize.Height / (pageSize.Height - pagingInfo.HeaderSize.Height - pagingInfo.FooterSize.Height);
                if (totalPages % 1 > 0)
                {
                    totalPages += 1 - (totalPages % 1);
                }
                pagingInfo.TotalPages = (int)totalPages;
            }
        }

        /// <summary>
        /// Second paging phase, for a 1-based page: draws the slice of prerendered content for that
        /// page, then the header at the top and the footer at the bottom with OverDraw so neither
        /// clears the page. PrepareXmlPaging must have run first.
        /// </summary>
        public void ProcessXmlWithPaging(IGraphics graphics, NSize pageSize, int page)
        {
            if (page < 1) throw new Exception("page argument must be grater than zero");
            if (pagingInfo == null) throw new Exception("You must call PrepareXmlPaging first");
            XamlProcessorParams processorParams = new XamlProcessorParams();
            processorParams.IsPrerenderedXML = true;
            this.processorParams.DrawRuler = ShowRuler;
            // Top of the page's slice in content coordinates; page 2 with a 700 usable height
            // starts at 700.
            float top = (page - 1) * (pageSize.Height - pagingInfo.HeaderSize.Height - pagingInfo.FooterSize.Height);
            // Only stack children whose RenderArea intersects this region are drawn; the others
            // just advance the layout by their stored size.
            processorParams.RenderRegion = new NRectangle(0, top, pageSize.Width, pageSize.Height - pagingInfo.HeaderSize.Height - pagingInfo.FooterSize.Height);
            // DrawStack translates the surface down by this once, pushing the content below the
            // header that is drawn separately.
            processorParams.PagingMargin = pagingInfo.HeaderSize.Height;
            // IsPrerenderedXML tells DrawStack to use the stored RenderArea values instead of
            // measuring again.
            ProcessXml(pagingInfo.Content, graphics, new NRectangle(0, 0, pageSize.Width, float.MaxValue), processorParams);
            // Clears both the region translation from ProcessXml and the PagingMargin shift, so
            // the header and footer are placed in page coordinates.
            graphics.ResetTranslation();
            // The content call stored this same params object in the field, so the next lines
            // clear its region and turn on OverDraw for what follows.
            processorParams.IsPrerenderedXML = false;
            this.processorParams.RenderRegion = null;

            this.processorParams.OverDraw = true;
            if (pagingInfo.Header != null)
            {
                // The header gets the page width and its measured height at the top of the page.
                ProcessXml(pagingInfo.Header, graphics, new NRectangle(0, 0, pageSize.Width, pagingInfo.HeaderSize.Height), new XamlProcessorParams { OverDraw = true });
            }

            if (pagingInfo.Footer != null)
            {
                // The footer is drawn on every page, or only on the page equal to TotalPages when
                // FooterOnlyOnLastPage is set.
                if ((pagingInfo.FooterOnlyOnLastPage && page == pagingInfo.TotalPages) || !pagingInfo.FooterOnlyOnLastPage)
                {
                    // Footer sits flush with the page bottom; with page height 800 and footer 40
                    // its top is 760.
                    float top2 = pageSize.Height - pagingInfo.FooterSize.Height;
                    ProcessXml(pagingInfo.Footer, graphics, new NRectangle(0, top2, pageSize.Width, pagingInfo.FooterSize.Height), new XamlProcessorParams { OverDraw = true });
                }
            }
            this.processorParams.OverDraw = false;
        }

        /// <summary>
        /// Measures an element by drawing it with a fresh processor that shares only the bindings;
        /// the surface's PreRendering is set to true and left that way. The fresh instance uses its
        /// defaults (SM screen size, ScaleFactor 1) rather than the caller's, and SetBindings
        /// throws when bindings is null.
        /// </summary>
        public static NSize CalculateSize(XElement root, IGraphics graphics, NRectangle rectangle, IDictionary<string, object> bindings)
        {
            graphics.PreRendering = true;
            XamlProcessor utils = new XamlProcessor();
            utils.SetBindings(bindings);
            utils.processorParams = new XamlProcessorParams() { IsPrerenderedXML = false, PreRender = false };
            return utils.DrawXElement(root, graphics, rectangle);
        }

        #region Render Methods

        /// <summary>
        /// Draws the XElement.
        /// </summary>
        /// <param name="element">XML Element</param>
        /// <param name="g"></param>
        /// <param name="rect">Drawing area</param>
        /// <returns>Occupied drawing area</returns>
        protected NSize DrawXElement(XElement element, IGraphics g, NRectangle rect)
        {
            // An element whose IsVisible resolves false draws nothing, occupies no space and gets
            // no RenderArea.
            if (!AttributeHelper.ResolveResponsiveBoolAttribute("IsVisible", element, bindings, inheritedAttributes, true))
            {
                return new NSize(0, 0);
            }
            // -1 marks an absent Width; any other value replaces the available width before
            // margins are taken off.
            float width = AttributeHelper.GetFloatAttribute("Width", element, inheritedAttributes, -1);
            if (width > -1)
            {
                rect.Width = width;
            }

            // Margins are taken only where the rectangle is larger than them; a width of 100 with
            // left margin 10 becomes left + 10 and width 90.
            var margin = GetRectWithMargin(element, rect);
            if (rect.Width > margin.Left)
            {
                rect.Left += margin.Left;
                rect.Width -= margin.Left;
            }
            // Height 0 means unbounded (auto) height, so the top margin still moves the origin but
            // there is no height to reduce.
            if (rect.Height == 0 || rect.Height > margin.Top)
            {
                rect.Top += margin.Top;
                if (rect.Height > 0)
                {
                    rect.Height -= margin.Top;
                }
            }
            if (rect.Height > margin.Bottom)
            {
                // do not break if height == margin.Bottom too, because next statement do rect.Height -= margins.Bottom
                rect.Height -= margin.Bottom;
            }
            if (rect.Width > margin.Right)
            {
                rect.Width -= margin.Right;
            }

            // Entry size of the inherited list; everything pushed below is removed back to this
            // count after the element is drawn, whichever branch runs.
            int startAttributesCount = inheritedAttributes.Count;
            // ===============================================
            // bindingContext
            var bindingContextAttribute = element.Attribute("BindingContext");
            // A BindingContext on this element becomes visible to binding resolution in all its
            // descendants.
            if (bindingContextAttribute != null)
            {
                inheritedAttributes.Add(bindingContextAttribute);
            }

            // ===============================================
            // culture
            var cultureAttribute = element.Attribute("Culture");
            if (cultureAttribute != null)
            {
                inheritedAttributes.Add(cultureAttribute);
            }

            // Saved so the culture can be put back after this subtree if no ancestor sets one.
            var previousCulture = CultureInfo.CurrentCulture;
            var culture = inheritedAttributes.FindLast(x => x.Name == "Culture");
            if (culture != null)
            {
                // CurrentCulture is per thread, so this culture governs formatting and any
                // culture-sensitive parsing in every Draw method of this subtree; user overrides
                // are disabled.
                CultureInfo.CurrentCulture = new CultureInfo(culture.Value, false);
            }

            // ===============================================
            // other inherited attributes
            var FontSize = AttributeHelper.GetResponsiveAttributeOrDefault("FontSize", element, inheritedAttributes, string.Empty);
            // The resolved FontSize, which may come from this element or from the inherited list,
            // is pushed so descendants inherit it; an empty result pushes nothing.
            if (FontSize.Value != string.Empty)
            {
                inheritedAttributes.Add(FontSize);
            }

            var Font = AttributeHelper.GetResponsiveAttributeOrDefault("Font", element, inheritedAttributes, string.Empty);
            if (Font.Value != string.Empty)
            {
                inheritedAttributes.Add(Font);
            }
            // ========================================================
            NSize childSize = new NSize();
            // Dispatch by local name; Line and unknown names draw nothing, so they occupy only
            // their margins.
            if (element.Name.LocalName == "Stack")
            {
                childSize = DrawStack(element, g, rect);
            }
            else if (element.Name.LocalName == "Label")
            {
                childSize = DrawLabel(element, g, rect);
            }
            else if (element.Name.LocalName == "Grid")
            {
                childSize = DrawGrid(element, g, rect);
            }
            else if (element.Name.LocalName == "Line")
            {
            }
            else if (element.Name.LocalName == "Box")
            {
                childSize = DrawBox(element, g, rect);
            }
            else if (element.Name.LocalName == "Field")
            {
                childSize = DrawField(element, g, rect);
            }
            else if (element.Name.LocalName == "Image")
            {
                childSize = DrawImage(element, g, rect);
            }
            else if (element.Name.LocalName == "Data")
            {
                childSize = DrawDataGrid(element, g, rect);
            }
            else if (element.Name.LocalName == "List")
            {
                childSize = DrawList(element, g, rect);
            }
            else if (element.Name.LocalName == "Barcode")
            {
                childSize = DrawBarcode(element, g, rect);
            }
            else if (element.Name.LocalName == "QrCode")
            {
                childSize = DrawQrCode(element, g, rect);
            }

            if (inheritedAttributes.Count > startAttributesCount)
            {
                // Pops only what this element pushed, keeping the list as the parent left it.
                inheritedAttributes.RemoveRange(startAttributesCount, inheritedAttributes.Count - startAttributesCount);
            }

            //restore culture
            culture = inheritedAttributes.FindLast(x => x.Name == "Culture");
            // After popping, the nearest ancestor's Culture is applied again, or the culture saved
            // on entry when no ancestor has one.
            if (culture != null)
            {
                CultureInfo.CurrentCulture = new CultureInfo(culture.Value, false);
            }
            else
            {
                CultureInfo.CurrentCulture = previousCulture;
            }

            // The reported size adds both horizontal margins and both vertical margins back onto
            // the child's size, so parents lay elements out including their margins.
            NSize size = childSize.Inflate(margin.Left + margin.Right, margin.Top + margin.Bottom);
            // During prerendering each drawn element records "left,top,width,height" in invariant
            // culture; the position is after margins were applied while the size includes them,
            // and DrawStack reads this back for paged rendering.
            if (processorParams.PreRender)
            {
                var renderAreaAttribute = element.Attribute("RenderArea");
                var val = $"{rect.Left.ToString(CultureInfo.InvariantCulture)},{rect.Top.ToString(CultureInfo.InvariantCulture)},{size.Width.ToString(CultureInfo.InvariantCulture)},{size.Height.ToString(CultureInfo.InvariantCulture)}";
                if (renderAreaAttribute != null)
                {
                    renderAreaAttribute.Value = val;
                }
                else
                {
                    element.Add(new XAttribute("RenderArea", val));
                }
            }
            return size;
        }

        public void Reset()
        {
            // Empties the inherited attribute stack.
            inheritedAttributes.Clear();
        }
        public void SetBindings(IDictionary<string, object> bindings)
        {
            if (bindings == null)
                throw new Exception("bindings cannot be null");
            this.bindings = bindings;
        }

        /// <summary>
        /// Draws the grid.
        /// </summary>
        /// <param name="element">Grid XML Element</param>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <returns>Occupied drawing area</returns>
        protected virtual NSize DrawGrid(XElement element, IGraphics g, NRectangle rect)
        {
            /* STEP 1: Calc grid col and row sizes*/
            List<GridCell> cells = null;
            if (element.HasElements)
            {
                cells = GridRenderHelper.GetGridCellSizes(element, rect, inheritedAttributes, processorParams.PreRender, ScaleFactor, AttributeHelper);
            }
            else
            {
                return new NSize();
            }
            if (cells.Count == 0)
            {
                // With no row or column definitions the grid is one auto-height cell spanning the
                // available width.
                cells.Add(new GridCell() { Column = 0, Row = 0, Rect = new NRectangle(rect.Left, rect.Top, rect.Width, 0) });
            }

            /* STEP 2: Calculates AUTO widths/heights */
            var autoSizeCells = cells.Where(c => c.Rect.Height == 0).ToArray();
            // Cells with height 0 are auto rows whose height comes from their content.
            if (autoSizeCells != null && autoSizeCells.Length > 0)
            {
                // The measuring pass runs with the surface in prerendering mode; the earlier flag
                // is restored at the end of this block.
                bool preRender = g.PreRendering;
                if (!g.PreRendering)
                {
                    g.PreRendering = true;
                }
                // Measuring pass: auto-height cells receive the heights their children need,
                // written into the shared cell list.
                RenderGridElements(element, g, cells, rect);
                int[] autoSizeRows = autoSizeCells.Select(c => c.Row).Distinct().ToArray();

                /* 2.b. Adjust the height of the cells with height=0 for the row */
                for (int i = 0; i < autoSizeRows.Length; i++)
                {
                    int row = autoSizeRows[i];
                    // Every cell in an auto row takes the tallest cell height in that row; heights
                    // 0, 24 and 18 make the whole row 24.
                    float height = cells.Where(c => c.Row == row).Select(c => c.Rect.Height).Max();
                    foreach (var cell in cells)
                    {
                        if (cell.Row == row)
                        {
                            cell.Rect.Height = height;
                        }
                    }
                }
                /* 2.c. Calculate top position for widht previously calculated */
                var rows = cells.Select(x => x.Row).Distinct().OrderBy(x => x);
                // Row tops are stacked again from the grid top; rows 24 and 30 high starting at
                // 100 get tops 100 and 124.
                float top = rect.Top;
                foreach (var row in rows)
                {
                    float rowHeight = 0;
                    foreach (var cell in cells)
                    {
                        if (cell.Row == row)
                        {
                            cell.Rect.Top = top;
                            if (rowHeight < cell.Rect.Height)
                            {
                                rowHeight = cell.Rect.Height;
                            }
                        }
                    }
                    top += rowHeight;
                }
                g.PreRendering = preRender;
            }

            // Prerendering stores the cell areas as a Grid.Cells first child; the first-child
            // check prevents adding a second copy when the same tree is prerendered again, and
            // RenderGridElements skips that child.
            if (processorParams.PreRender && element.Elements().First().Name != "Grid.Cells")
            {
                XElement cellsRenderingAreaElement = new XElement("Grid.Cells");
                foreach (GridCell cell in cells)
                {
                    XElement cellArea = new XElement("Cell");
                    cellArea.Add(AttributeHelper.RectangleToAttribute("Area", cell.Rect));
                    cellArea.Add(new XAttribute("Row", cell.Row));
                    cellArea.Add(new XAttribute("Column", cell.Column));
                    cellArea.Add(new XAttribute("Margin", cell.Margin.ToString()));
                    cellsRenderingAreaElement.Add(cellArea);
                }
                element.AddFirst(cellsRenderingAreaElement);
            }

            // this occupied size
            float sizeWidth = cells.Where(c => c.Row == 0).Select(c => c.Rect.Width).Sum();
            // Grid width is the sum of row 0 cell widths and height the sum of column 0 cell
            // heights.
            float sizeHeight = cells.Where(c => c.Column == 0).Select(c => c.Rect.Height).Sum();

            /* STEP 3: Draw background */
            var background = AttributeHelper.GetResponsiveAttributeOrDefaultNull("Background", element, null, null);
            // Background is filled before the children so they paint over it.
            if (background != null)
            {
                g.DrawRectangle(new NRectangle(rect.Left, rect.Top, sizeWidth, sizeHeight), string.Empty, 0, ColorHelper.ToHexColor(background.Value), false);
            }
            /* STEP 4: Draw child */
            RenderGridElements(element, g, cells, rect);

            /* STEP 5: Draw grid */
            if (cells?.Count > 0)
            {
                // ShowGrid defaults to All; None draws no lines, Rows, Columns and Underline draw
                // partial lines, and any other value draws nothing.
                XAttribute showGrid = AttributeHelper.GetAttributeOrDefault("ShowGrid", element, inheritedAttributes, "All");
                if (showGrid.Value != "None")
                {
                    // Thickness is parsed with int.Parse, so a non-integer value throws and aborts
                    // the render.
                    int thick = int.Parse(AttributeHelper.GetAttributeOrDefault("Thickness", element, inheritedAttributes, "1").Value);
                    if (showGrid.Value == "All")
                    {
                        foreach (var cell in cells)
                        {
                            g.DrawRectangle(cell.Rect, BlackColor, thick, null, false);
                        }
                    }
                    else if (showGrid.Value == "Rows")
                    {
                        // borders
                        g.DrawRectangle(new NRectangle(rect.Left, rect.Top, sizeWidth, sizeHeight), BlackColor, thick, null, false);
                        // Rows mode: outline plus one horizontal line under each row, drawn from
                        // that row's column 0 cell across the full grid width.
                        foreach (var cell in cells)
                        {
                            if (cell.Column == 0)
                            {
                                g.DrawLine(cell.Rect.Left, cell.Rect.Bottom, cell.Rect.Left + sizeWidth, cell.Rect.Bottom, BlackColor, thick);
                            }
                        }
                    }
                    else if (showGrid.Value == "Columns")
                    {
                        // borders
                        g.DrawRectangle(new NRectangle(rect.Left, rect.Top, sizeWidth, sizeHeight), BlackColor, thick, null, false);
                        // Columns mode: outline plus one vertical line at the right edge of each
                        // row 0 cell, down the full grid height.
                        foreach (var cell in cells)
                        {
                            if (cell.Row == 0)
                            {
                                g.DrawLine(cell.Rect.Right, cell.Rect.Top, cell.Rect.Right, cell.Rect.Top + sizeHeight, BlackColor, thick);
                            }
                        }
                    }
                    else if (showGrid.Value == "Underline")
                    {
                        // Underline mode draws only the line under each row, without the outline.
                        foreach (var cell in cells)
                        {
                            if (cell.Column == 0)
                            {
                                g.DrawLine(cell.Rect.Left, cell.Rect.Bottom, cell.Rect.Left + sizeWidth, cell.Rect.Bottom, BlackColor, thick);
                            }
                        }
                    }
                }
            }

            return new NSize() { Width = sizeWidth, Height = sizeHeight };
        }

        // method that do the real job of rendering
        private void RenderGridElements(XElement gridElement, IGraphics g, List<GridCell> cells, NRectangle parentRect)
        {
            // Places each grid child in its cell, merging spanned cells into one area, and draws
            // it; in the measuring pass it also writes the height an auto cell needs back into the
            // cell list that DrawGrid reads.
            foreach (XElement gridChildElement in gridElement.Elements())
            {
                if (gridChildElement.Name == "Grid.Cells")
                {
                    // skip this
                }
                else
                {
                    var rowAttribute = AttributeHelper.GetResponsiveAttributeOrDefault("Grid.Row", gridChildElement, inheritedAttributes, "0");
                    // Grid.Row, Grid.Column and their spans resolve responsively with defaults 0,
                    // 0, 1 and 1 and are parsed with int.Parse.
                    int row = int.Parse(rowAttribute.Value);
                    /// define col
                    var colAttribute = AttributeHelper.GetResponsiveAttributeOrDefault("Grid.Column", gridChildElement, inheritedAttributes, "0");
                    int col = int.Parse(colAttribute.Value);
                    /// define colspan
                    var colSpanAttribute = AttributeHelper.GetResponsiveAttributeOrDefault("Grid.ColumnSpan", gridChildElement, inheritedAttributes, "1");
                    int colspan = int.Parse(colSpanAttribute.Value);

                    /// define rowspan
                    var rowspanAttribute = AttributeHelper.GetResponsiveAttributeOrDefault("Grid.RowSpan", gridChildElement, inheritedAttributes, "1");
                    int rowspan = int.Parse(rowspanAttribute.Value);

                    /// Gets all cells for horizontal and vertical span
                    var spanCells = cells.Where(c => c.Column >= col && c.Column <= (col + colspan - 1) && c.Row >= row && c.Row <= (row + rowspan - 1)).ToArray();
                    if (spanCells == null)
                        spanCells = new GridCell[] { cells[0] };

                    /// calculates top and left for cell
                    var cell = cells.Where(c => c.Column == col && c.Row == row).FirstOrDefault();

                    // A child whose row and column match no cell is not drawn.
                    if (cell != null)
                    {
                        /// calculate the rect area for the cell
                        NRectangle cellRect = new NRectangle(cell.Rect);
                        // Starts from the anchor cell's margin; each side is widened below to the
                        // largest margin among the spanned cells.
                        Thickness margin = cell.Margin;
                        /// stretch the area over subcells (if colspan or rowspan)
                        foreach (var c in spanCells)
                        {
                            if (c.Rect.Height == 0)
                            {
                                // Spanned cells without a height are flagged so the extra height
                                // can be assigned to one of them later.
                                c.IsAutoHeight = true;
                            }
                        }
                        foreach (var c in spanCells)
                        {
                            /// skip self
                            if (!(c.Row == cell.Row && c.Column == cell.Column))
                            {
                                // A spanned cell in the same row adds its width; a column span
                                // over cells 100 and 80 wide gives a 180-wide area.
                                if (c.Row == cell.Row)
                                {
                                    // extend to the right
                                    cellRect = cellRect.Inflate(new Thickness(0, 0, c.Rect.Width, 0));
                                }
                                else
                                {
                                    if (c.Rect.Height > 0)
                                    {
                                        // extend to the bottom
                                        cellRect = cellRect.Inflate(new Thickness(0, 0, 0, c.Rect.Height));
                                    }
                                    else
                                    {
                                        // A spanned auto-height row makes the merged area auto
                                        // height.
                                        cellRect.Height = 0;
                                    }
                                }
                                /// Adjust the margins of the area to be the same
                                if (margin.Left < c.Margin.Left)
                                {
                                    margin.Left = c.Margin.Left;
                                }
                                if (margin.Right < c.Margin.Right)
                                {
                                    margin.Right = c.Margin.Right;
                                }
                                if (margin.Top < c.Margin.Top)
                                {
                                    margin.Top = c.Margin.Top;
                                }
                                if (margin.Bottom < c.Margin.Bottom)
                                {
                                    margin.Bottom = c.Margin.Bottom;
                                }
                            }
                        }

                        // Auto-height area: the child is drawn bounded by the parent's height,
                        // then the area takes the child's height plus margins. The part not
                        // covered by the spanned cells' current heights goes to the first auto
                        // cell by row then column. For example, spanned rows of 20 and 0 with a
                        // required 50 leave 30 for the auto row.
                        if (cellRect.Height == 0)
                        {
                            /// area not known by now (Auto size)
                            cellRect.Height = parentRect.Height;
                            NSize insideSize = DrawXElement(gridChildElement, g, cellRect.Srink(margin)); // margin substract empty space
                            cellRect.Height = insideSize.Height + (margin.TotalVertical * 2); // changes rect with new height (fix height and widht adding empty margins again)
                            var usedHeightInAutoCells = spanCells.Sum(x => x.Rect.Height);
                            var remainHeight = cellRect.Height - usedHeightInAutoCells;
                            var autoHeightCell = spanCells
                                .Where(c => c.IsAutoHeight)
                                .OrderBy(c => c.Row).ThenBy(c => c.Column)
                                .First();
                            autoHeightCell.Rect.Height = Math.Max(remainHeight, autoHeightCell.Rect.Height);
                        }
                        else
                        {
                            /// area already calculated (Fixed size)
                            DrawXElement(gridChildElement, g, cellRect.Srink(margin));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses Margin as "a" for all sides, "h,v" for horizontal and vertical, or "l,t,r,b",
        /// scaling each integer by ScaleFactor; "10,4" with ScaleFactor 2 gives left and right 20,
        /// top and bottom 8. Any other count of comma-separated parts gives zero margins.
        /// </summary>
        private Thickness GetRectWithMargin(XElement element, NRectangle rect, string defaultMargin = "")
        {
            var marginAttribute = AttributeHelper.GetAttributeOrDefault("Margin", element, inheritedAttributes, defaultMargin);
            if (!string.IsNullOrEmpty(marginAttribute.Value))
            {
                if (marginAttribute.Value.Contains(","))
                {
                    string[] margins = marginAttribute.Value.Split(',');
                    if (margins.Length == 2)
                    {
                        int horizontal = int.Parse(margins[0]);
                        int vertical = int.Parse(margins[1]);

                        return new Thickness() { Left = horizontal * ScaleFactor, Right = horizontal * ScaleFactor, Top = vertical * ScaleFactor, Bottom = vertical * ScaleFactor };
                    }
                    else if (margins.Length == 4)
                    {
                        int left = int.Parse(margins[0]);
                        int top = int.Parse(margins[1]);
                        int right = int.Parse(margins[2]);
                        int bottom = int.Parse(margins[3]);

                        return new Thickness() { Left = left * ScaleFactor, Top = top * ScaleFactor, Right = right * ScaleFactor, Bottom = bottom * ScaleFactor };
                    }
                    return new Thickness();
                }
                else
                {
                    var m = int.Parse(marginAttribute.Value) * ScaleFactor;
                    return new Thickness { Left = m, Top = m, Right = m, Bottom = m };
                }
            }
            else
            {
                return new Thickness();
            }
        }

        /// <summary>
        /// Draws the string.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <returns>Occupied drawing area</returns>
        protected virtual NSize DrawLabel(XElement element, IGraphics g, NRectangle rect)
        {
            var width = AttributeHelper.GetAttributeOrDefault("Width", element, inheritedAttributes, rect.Width.ToString());
            var fontFamily = AttributeHelper.GetAttributeOrDefault("Font", element, inheritedAttributes, "Arial");
            var fontSize = AttributeHelper.GetResponsiveAttributeOrDefault("FontSize", element, inheritedAttributes, "11");
            var background = AttributeHelper.GetColorAttribute("Background", element, inheritedAttributes, "");
            var forecolor = AttributeHelper.GetColorAttribute("TextColor", element, inheritedAttributes, "Black");
            var fontBold = AttributeHelper.GetAttributeOrDefault("FontBold", element, inheritedAttributes, "false");
            var underline = AttributeHelper.GetBoolAttribute("Underline", element, inheritedAttributes, false);
            var format = AttributeHelper.GetAttributeOrDefault("Format", element, inheritedAttributes, string.Empty);
            var hAlign = AttributeHelper.GetAttributeOrDefault("HAlign", element, inheritedAttributes, "Left");
            var vAlign = AttributeHelper.GetAttributeOrDefault("VAlign", element, inheritedAttributes, "Top");
            var wrapAttribute = AttributeHelper.GetAttributeOrDefault("Wrap", element, inheritedAttributes, "NoWrap");
            var textAttribute = element.Attribute("Text");
            // Height is read from the element only; 0 means the label takes whatever height the
            // string needs.
            var height = AttributeHelper.GetFloatAttribute("Height", element, null, 0);
            // Any Wrap value other than NoWrap turns wrapping on.
            var wrap = wrapAttribute.Value == "NoWrap" ? WrapMode.NoWrap : WrapMode.Wrap;
            if (height > 0)
            {
                rect.Height = height;
            }

            string format1 = AttributeHelper.ResolveTextBinding(format, textAttribute, bindings, inheritedAttributes);
            if (!string.IsNullOrWhiteSpace(format.Value))
            {
                format1 = string.Format(format1, format.Value);
            }

            // FontSize is parsed with the invariant culture, so "10.5" works whatever Culture is
            // in effect.
            NFont font = new NFont()
            {
                FontName = fontFamily.Value,
                Size = float.Parse(fontSize.Value, CultureInfo.InvariantCulture),
                Underline = underline,
            };
            // FontBold matches "true" ignoring case; every other value leaves the font regular.
            if (fontBold.Value.ToLower() == "true")
            {
                font.Bold = true;
            }
            HorizontalTextAlignment hAligment = HorizontalTextAlignment.Left;
            VerticalTextAlignment vAligment = VerticalTextAlignment.Top;
            // Unrecognised HAlign or VAlign values keep Left and Top.
            if (hAlign.Value == "Right")
            {
                hAligment = HorizontalTextAlignment.Right;
            }
            else if (hAlign.Value == "Center")
            {
                hAligment = HorizontalTextAlignment.Center;
            }
            else if (hAlign.Value == "Left")
            {
                hAligment = HorizontalTextAlignment.Left;
            }

            if (vAlign.Value == "Top")
            {
                vAligment = VerticalTextAlignment.Top;
            }
            else if (vAlign.Value == "Center")
            {
                vAligment = VerticalTextAlignment.Center;
            }
            else if (vAlign.Value == "Bottom")
            {
                vAligment = VerticalTextAlignment.Bottom;
            }

            if (string.IsNullOrEmpty(format1))
            {
                return new NSize(0, 0);
            }

            if (background.Length > 0)
            {
                // With a background the whole available rectangle is filled and the string's
                // measured size is returned, without the fixed-height override used below.
                g.DrawRectangle(rect, "", 0, ColorHelper.ToHexColor(background), false);
                return g.DrawString(format1, font, forecolor, rect, hAligment, vAligment, wrap);
            }
            else
            {
                var size = g.DrawString(format1, font, forecolor, rect, hAligment, vAligment, wrap);
                if (height > 0)
                {
                    // Without a background a fixed Height replaces the measured height in the
                    // reported size.
                    size.Height = height;
                }
                return size;
            }
        }

        /// <summary>
        /// Draws a barcode of Text's resolved value; without a Text attribute nothing is drawn.
        /// Type defaults to Code39 and is matched to BarcodeType ignoring case, so an unknown name
        /// makes Enum.Parse throw. The reported size is the box given to the barcode, not its
        /// measured bars.
        /// </summary>
        private NSize DrawBarcode(XElement element, IGraphics g, NRectangle rect)
        {
            var textAttribute = element.Attribute("Text");
            if (textAttribute == null)
            {
                return new NSize(0, 0);
            }
            string format = AttributeHelper.ResolveTextBinding(null, textAttribute, bindings, inheritedAttributes);

            var barcodeType = AttributeHelper.GetAttributeOrDefault("Type", element, inheritedAttributes, "Code39");
            // The default width is written with rect.Width.ToString() and read back with
            // float.Parse, both in the current culture, so the round trip matches.
            var width = AttributeHelper.GetAttributeOrDefault("Width", element, inheritedAttributes, rect.Width.ToString());
            var height = AttributeHelper.GetFloatAttribute("Height", element, null, 50);
            var hAlign = AttributeHelper.GetAttributeOrDefault("HAlign", element, inheritedAttributes, "Left");
            var vAlign = AttributeHelper.GetAttributeOrDefault("VAlign", element, inheritedAttributes, "Top");

            HorizontalTextAlignment hAligment = HorizontalTextAlignment.Left;
            VerticalTextAlignment vAligment = VerticalTextAlignment.Top;

            if (hAlign.Value == "Right")
            {
                hAligment = HorizontalTextAlignment.Right;
            }
            else if (hAlign.Value == "Center")
            {
                hAligment = HorizontalTextAlignment.Center;
            }
            else if (hAlign.Value == "Left")
            {
                hAligment = HorizontalTextAlignment.Left;
            }

            if (vAlign.Value == "Top")
            {
                vAligment = VerticalTextAlignment.Top;
            }
            else if (vAlign.Value == "Center")
            {
                vAligment = VerticalTextAlignment.Center;
            }
            else if (vAlign.Value == "Bottom")
            {
                vAligment = VerticalTextAlignment.Bottom;
            }

            if (height > 0)
            {
                // Height defaults to 50 and replaces the available height.
                rect.Height = height;
            }
            rect.Width = float.Parse(width.Value);

            var bType = (BarcodeType)Enum.Parse(typeof(BarcodeType), barcodeType.Value, true);

            g.DrawBarcode(rect, bType, vAligment, hAligment, format);

            return rect.Size;
        }


        /// <summary>
        /// Draws a QR code of the resolved text, sized by the element's Size attribute (default
        /// 80), and returns the size the surface reports; a missing or blank text draws nothing.
        /// </summary>
        private NSize DrawQrCode(XElement element, IGraphics g, NRectangle rect)
        {
            var textAttribute = element.Attribute("Text");
            if (textAttribute == null)
            {
                return new NSize(0, 0);
            }
            string text = AttributeHelper.ResolveTextBinding(null, textAttribute, bindings, inheritedAttributes);
            if (string.IsNullOrWhiteSpace(text))
            {
                return new NSize(0, 0);
            }

            var size = AttributeHelper.GetFloatAttribute("Size", element, null, 80);
            var hAlign = AttributeHelper.GetAttributeOrDefault("HAlign", element, inheritedAttributes, "Left");
            var vAlign = AttributeHelper.GetAttributeOrDefault("VAlign", element, inheritedAttributes, "Top");

            HorizontalTextAlignment hAligment = HorizontalTextAlignment.Left;
            VerticalTextAlignment vAligment = VerticalTextAlignment.Top;

            if (hAlign.Value == "Right")
            {
                hAligment = HorizontalTextAlignment.Right;
            }
            else if (hAlign.Value == "Center")
            {
                hAligment = HorizontalTextAlignment.Center;
            }
            else if (hAlign.Value == "Left")
            {
                hAligment = HorizontalTextAlignment.Left;
            }

            if (vAlign.Value == "Top")
            {
                vAligment = VerticalTextAlignment.Top;
            }
            else if (vAlign.Value == "Center")
            {
                vAligment = VerticalTextAlignment.Center;
            }
            else if (vAlign.Value == "Bottom")
            {
                vAligment = VerticalTextAlignment.Bottom;
            }
            return g.DrawQRcode(rect, vAligment, hAligment, size, text);
        }

        /// <summary>
        /// Draws the string with a title.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <returns>Occupied drawing area</returns>
        protected virtual NSize DrawField(XElement element, IGraphics g, NRectangle rect)
        {
            float width = AttributeHelper.GetFloatAttribute("TitleWidth", element, inheritedAttributes, 0);
            var fontFamily = AttributeHelper.GetAttributeOrDefault("Font", element, inheritedAttributes, "Arial");
            var fontSize = AttributeHelper.GetFloatAttribute("FontSize", element, inheritedAttributes, 11);
            var background = AttributeHelper.GetColorAttribute("Background", element, inheritedAttributes, "");
            var forecolor = AttributeHelper.GetColorAttribute("TextColor", element, inheritedAttributes, "Black");
            var fontBold = AttributeHelper.GetBoolAttribute("FontBold", element, inheritedAttributes, false);
            var fontUnderline = AttributeHelper.GetAttributeOrDefault("FontUnderline", element, inheritedAttributes, "");
            var format = AttributeHelper.GetAttributeOrDefault("Format", element, inheritedAttributes, string.Empty);
            var vAlign = AttributeHelper.GetVerticalAligmantAttribute("VAlign", element, inheritedAttributes, VerticalTextAlignment.Top);
            var wrapAttribute = AttributeHelper.GetAttributeOrDefault("Wrap", element, inheritedAttributes, "NoWrap");
            var wrap = wrapAttribute.Value == "NoWrap" ? WrapMode.NoWrap : WrapMode.Wrap;
            var textAttribute = element.Attribute("Text");
            var titleAttribute = element.Attribute("Title");

            var titleHAlign = AttributeHelper.GetHorizontalAligmantAttribute("TitleHAlign", element, inheritedAttributes, HorizontalTextAlignment.Left);
            var titleFontSize = AttributeHelper.GetFloatAttribute("TitleFontSize", element, inheritedAttributes, fontSize);
            var titleFontBold = AttributeHelper.GetBoolAttribute("TitleFontBold", element, inheritedAttributes, fontBold);
            var ratio = AttributeHelper.GetFloatAttribute("Ratio", element, inheritedAttributes, 50);
            var stackOrientation = AttributeHelper.GetAttributeOrDefault("Stack", element, inheritedAttributes, "H");
            var titleFont = AttributeHelper.GetAttributeOrDefault("TitleFont", element, inheritedAttributes, "");

            string format1 = AttributeHelper.ResolveTextBinding(format, textAttribute, bindings, inheritedAttributes);
            string title = AttributeHelper.ResolveTextBinding(null, titleAttribute, bindings, inheritedAttributes);
            if (!string.IsNullOrWhiteSpace(format.Value))
            {
                format1 = string.Format(format1, format.Value);
            }

            NFont font = new NFont()
            {
                FontName = fontFamily.Value,
                Size = fontSize,
                Bold = fontBold
            };
            if (string.IsNullOrEmpty(format1))
            {
                return new NSize(0, 0);
            }


            // An empty TitleFont falls back to the value's font family.
            string titleFontFamily = titleFont.Value.Length > 0 ? titleFont.Value : font.FontName;
            NFont titleFontCombo = new NFont()
            {
                FontName = titleFontFamily,
                Bold = titleFontBold,
                Size = titleFontSize
            };
            if (stackOrientation.Value != "V")
            {
                // In side-by-side layout the value defaults to right alignment; in the vertical
                // layout it defaults to left.
                var textHAligment = AttributeHelper.GetHorizontalAligmantAttribute("TextHAlign", element, inheritedAttributes, HorizontalTextAlignment.Right);
                // Title width as a percentage of the row; width 300 with Ratio 40 gives a 120
                // title and a 180 value area starting at left + 120.
                var titleWidth = rect.Width * ratio / 100;

                // A fixed TitleWidth turns off the ratio split.
                if (width > 0)
                {
                    // with title static withd ignore title ratio
                    ratio = 0;
                }

                if (ratio > 0)
                {
                    // Proportion
                    var validRect = g.DrawString(title, titleFontCombo, forecolor, new NRectangle(rect.Left, rect.Top, titleWidth, rect.Height), titleHAlign, vAlign, WrapMode.NoWrap);
                    var validRect2 = g.DrawString(format1, font, forecolor, new NRectangle(rect.Left + titleWidth, rect.Top, rect.Width - titleWidth, rect.Height), textHAligment, vAlign, wrap);
                    // Reports the larger of the two widths and heights rather than their sum.
                    return new NSize(Math.Max(validRect.Width, validRect2.Width), Math.Max(validRect.Height, validRect2.Height));
                }
                else
                {
                    // Auto fit width to title
                    var fixedTitleWidth = width > 0 ? width : rect.Width;
                    var validRect = g.DrawString(title, titleFontCombo, forecolor, new NRectangle(rect.Left, rect.Top, fixedTitleWidth, rect.Height), titleHAlign, vAlign, wrap);
                    if (width > 0)
                    {
                        // The fixed width, not the measured title width, positions the value,
                        // which begins 10 units after it.
                        validRect.Width = fixedTitleWidth;
                    }

                    var validRect2 = g.DrawString(format1, font, forecolor, new NRectangle(rect.Left + validRect.Width + 10, rect.Top, rect.Width - validRect.Width - 10, rect.Height), textHAligment, vAlign, wrap);
                    return new NSize(Math.Max(validRect.Width, validRect2.Width), Math.Max(validRect.Height, validRect2.Height));
                }
            }
            else
            {
                var textHAligment = AttributeHelper.GetHorizontalAligmantAttribute("TextHAlign", element, inheritedAttributes, HorizontalTextAlignment.Left);

                var validRect = g.DrawString(title, titleFontCombo, forecolor, rect, titleHAlign, vAlign, wrap);
                // Vertical layout: the value starts directly below the title's measured height,
                // and the heights add up.
                rect.Top += validRect.Height;
                rect.Height -= validRect.Height;
                var validRect2 = g.DrawString(format1, font, forecolor, rect, textHAligment, vAlign, wrap);

                return new NSize(Math.Max(validRect.Width, validRect2.Width), validRect.Height + validRect2.Height);
            }
        }

        /// <summary>
        /// Draws an image.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <returns>Occupied drawing area</returns>
        private NSize DrawImage(XElement element, IGraphics g, NRectangle rect)
        {
            float width = AttributeHelper.GetFloatAttribute("Width", element, null, rect.Width);
            float height = AttributeHelper.GetFloatAttribute("Height", element, null, rect.Height);
            var background = AttributeHelper.GetAttributeOrDefault("Background", element, null, "");
            var scale = AttributeHelper.GetStringAttribute("Scale", element, null, "None");
            float opacity = AttributeHelper.GetFloatAttribute("Opacity", element, null, 1);
            if (!string.IsNullOrWhiteSpace(background.Value))
            {
                // The background fills the image box before the image itself is drawn.
                g.DrawRectangle(new NRectangle(rect.Left, rect.Top, width, height), "#000000", 0, ColorHelper.ToHexColor(background.Value), false);
            }

            // Scale maps None to DontResize, Resize to Resize and Fixed to ResizeKeepRatio; other
            // values keep DontResize.
            ImageScaling imageScale = ImageScaling.DontResize;
            if (scale == "None")
            {
                imageScale = ImageScaling.DontResize;
            }
            else if (scale == "Resize")
            {
                imageScale = ImageScaling.Resize;
            }
            else if (scale == "Fixed")
            {
                imageScale = ImageScaling.ResizeKeepRatio;
            }

            var hAlign = AttributeHelper.GetHorizontalAligmantAttribute("HAlign", element, null, HorizontalTextAlignment.Left);
            var vAlign = AttributeHelper.GetVerticalAligmantAttribute("VAlign", element, null, VerticalTextAlignment.Top);

            // ============= Image as binary stored

            var imageDataElement = element.Element("Image.Data");
            if (imageDataElement != null)
            {
                // Convert.FromBase64String throws FormatException on malformed data, which the
                // ProcessXml catch turns into LastError and a red frame.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(imageDataElement.Value)))
                    g.DrawImage(ms.ToArray(), new NRectangle(rect.Left, rect.Top, width, height), imageScale, vAlign, hAlign, opacity);
                return new NSize(width, height);
            }

            // ============= Image as remote resource


            var sourceAttribute = element.Attribute("Source");
            if (sourceAttribute != null)
            {
                var imageObj = BindingHelper.GetBindingFromAttribute(sourceAttribute, bindings) as string;
                if (imageObj != null)
                {
                    // ======= as binary data directly
                    if (imageObj.StartsWith("data:"))
                    {
                        string base64image = imageObj.ToString();
                        if (base64image.StartsWith("data:"))
                        {
                            // Drops everything up to and including "base64," (7 characters) so
                            // only the payload is decoded.
                            int n = base64image.IndexOf("base64,");
                            base64image = base64image.Remove(0, n + 7);
                        }
                        byte[] data = Convert.FromBase64String(base64image);
                        g.DrawImage(data, new NRectangle(rect.Left, rect.Top, width, height), imageScale, vAlign, hAlign, opacity);
                        return new NSize(width, height);
                    }

                    // ======= as a remote resource
                    else if (imageObj != null && imageObj.Length > 3 && processorParams.ResourceResolver != null)
                    {
                        // The resolver is awaited on a pool thread and Wait blocks until it
                        // finishes, so drawing stays synchronous; a failure surfaces from Wait as
                        // an AggregateException.
                        Task.Run(async () =>
                        {
                            var downloadResult = await processorParams.ResourceResolver.ResolveImageAsync(imageObj);
                            // A MemoryStream result is read directly; any other stream is first
                            // copied into a MemoryStream to get its bytes.
                            if (downloadResult is MemoryStream ms)
                            {
                                g.DrawImage(ms.ToArray(), new NRectangle(rect.Left, rect.Top, width, height), imageScale, vAlign, hAlign, opacity);
                            }
                            else if (downloadResult != null)
                            {
                                using (MemoryStream downloadMemStream = new MemoryStream())
                                {
                                    downloadResult.CopyTo(downloadMemStream);
                                    g.DrawImage(downloadMemStream.ToArray(), new NRectangle(rect.Left, rect.Top, width, height), imageScale, vAlign, hAlign, opacity);
                                }
                            }
                        }).Wait();
                        
                        return new NSize(width, height);
                    }
                }
                return new NSize(width, height);
            }

            return new NSize(0, 0);
        }


        /// <summary>
        /// Draws a box base on XML definition.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        protected virtual NSize DrawBox(XElement element, IGraphics g, NRectangle rect)
        {
            var heightAttribute = AttributeHelper.GetAttributeOrDefault("Height", element, inheritedAttributes, "0");
            var widthAttribute = AttributeHelper.GetAttributeOrDefault("Width", element, inheritedAttributes, "0");
            var thickness = AttributeHelper.GetAttributeOrDefault("BorderThickness", element, inheritedAttributes, "0");
            var background = AttributeHelper.GetAttributeOrDefault("Background", element, inheritedAttributes, "");


            if (float.TryParse(heightAttribute.Value, out var height))
            {
                float.TryParse(widthAttribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float width);
                if (width == 0)
                {
                    width = rect.Width;
                }
                // Thickness allows only digits and a decimal point, so a value it rejects skips
                // the rectangle while the box still reports its height.
                if (float.TryParse(thickness.Value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var border))
                {
                    string backg = null;
                    if (background.Value?.Length > 0)
                    {
                        backg = ColorHelper.ToHexColor(background.Value);
                    }

                    g.DrawRectangle(new NRectangle(rect.Left, rect.Top, width, height), BlackColor, border, backg, true);
                }
                return new NSize() { Width = rect.Width, Height = height };
            }
            else
            {
                return new NSize() { Width = rect.Width, Height = 0 };
            }
        }
        /// <summary>
        /// Draws the stack.
        /// </summary>
        /// <param name="element">Stack XML Element</param>
        /// <param name="g"></param>
        /// <param name="parentRect"></param>
        /// <returns>Occupied drawing area</returns>
        protected virtual NSize DrawStack(XElement element, IGraphics g, NRectangle parentRect)
        {
            /* STEP 1 - Define layout */
            var direction = element.Attribute("Orientation");
            if (direction == null)
            {
                direction = new XAttribute("Orientation", "Vertical");
            }
            bool vertical = direction.Value == "Vertical" || direction.Value == "V";
            float height = 0;
            if (!processorParams.PreRender)
            {
                height = AttributeHelper.GetFloatAttribute("Height", element, null, 0);
            }

            float actualWidth = 0, actualHeight = 0;
            NRectangle rectangle = parentRect;

            foreach (XElement child in element.Elements())
            {
                NSize childSize;
                // Paged rendering: a child outside the region is not drawn but its stored size
                // still advances the layout, keeping positions identical to the prerender.
                if (processorParams.IsPrerenderedXML && processorParams.RenderRegion != null)
                {
                    var area = AttributeHelper.GetPrerenderAreaAttribute(child);
                    if (!area.Intersects(processorParams.RenderRegion.Value))
                    {
                        childSize = area.Size;
                    }
                    else
                    {
                        //since we are rendering on a paged render, each element that needs rendering need be to moved up.
                        //the marging is moved down because the header is a separate element.
                        // but only if this is the first element to be rendered that appears in the render region.

                        if (!renderRegionYReset && processorParams.RenderRegion != null && area.Top >= processorParams.RenderRegion.Value.Top)
                        {
                            g.Translate(0, processorParams.PagingMargin);
                            renderRegionYReset = true;
                        }
                        DrawXElement(child, g, rectangle);
                        // The stored size keeps the layout identical to the prerender, whatever
                        // the drawn size turns out to be.
                        childSize = area.Size; // use the prerendered size of the control
                    }
                }
                else
                {
                    childSize = DrawXElement(child, g, rectangle);
                }

                if (vertical)
                {
                    // add up vertically
                    actualWidth = Math.Min(parentRect.Width, Math.Max(childSize.Width, actualWidth));
                    actualHeight += childSize.Height;
                    // The next child starts below the previous one with height 0, which means
                    // unbounded; top 100 and a child 30 high put the next at 130.
                    rectangle = new NRectangle(rectangle.Left, rectangle.Top + childSize.Height, rectangle.Width, 0);

                    // In a normal, unpaged render a bounded stack stops once the next position
                    // lies past its bottom.
                    if (!processorParams.PreRender && processorParams.RenderRegion == null && parentRect.Height > 0 && rectangle.Top > parentRect.Bottom)
                    {
                        break;
                    }

                    // In every mode the loop stops as soon as the accumulated height exceeds a
                    // bounded parent; the overflowing child is still counted in the height.
                    if (parentRect.Height > 0 && actualHeight > parentRect.Height)
                    {
                        break;
                    }

                }
                else
                {
                    // add up horizontally
                    actualWidth = Math.Min(parentRect.Width, actualWidth + childSize.Width);
                    if (parentRect.Height == 0)
                    {
                        // extend height to container bottom
                        actualHeight = Math.Max(actualHeight, childSize.Height);
                    }
                    else
                    {
                        // A bounded horizontal stack reports the parent height; an auto-height one
                        // reports its tallest child.
                        actualHeight = parentRect.Height;
                    }
                    rectangle = new NRectangle(rectangle.Left + childSize.Width, rectangle.Top, rectangle.Width - childSize.Width, rectangle.Height);
                }
            }

            if (height > 0)
            {
                // A fixed Height replaces the summed height in the report, while the width still
                // comes from the children.
                return new NSize() { Width = actualWidth, Height = height };
            }
            else
            {
                return new NSize() { Width = actualWidth, Height = actualHeight };
            }
        }
        /// <summary>
        /// Expands a Data element into generated child elements and draws them as a vertical stack.
        /// When prerendering, the element itself is rewritten into a Stack that keeps only Height
        /// and Margin. Later paged renders of the same tree therefore find concrete rows carrying
        /// RenderArea. Otherwise a detached Stack is drawn and the element is left as it was.
        /// </summary>
        protected virtual NSize DrawDataGrid(XElement element, IGraphics g, NRectangle rect)
        {
            float height = AttributeHelper.GetFloatAttribute("Height", element, null, 0);
            var margin = AttributeHelper.GetAttributeOrDefaultNull("Margin", element, null, null);
            XElement root = new XElement("Stack");

            var children = DataGridHelper.GenerateDataGridElements(element, bindings, inheritedAttributes, AttributeHelper);
            root.Add(children);

            if (root?.HasElements == true)
            {
                if (processorParams.PreRender)
                {
                    element.Name = "Stack";
                    // RemoveAttributes clears everything, so Height and Margin are captured
                    // beforehand and added back.
                    element.RemoveAttributes();
                    element.ReplaceAll(root.Elements());
                    if (height > 0)
                    {
                        element.Add(new XAttribute("Height", height));
                    }

                    if (margin != null)
                    {
                        element.Add(margin);
                    }
                    return DrawStack(element, g, rect);
                }
                else
                {
                    return DrawStack(root, g, rect);

                }
            }
            // No generated rows means the element occupies nothing.
            return new NSize();
        }

        /// <summary>
        /// Expands a List element using its first child as the item template. The element is
        /// rewritten into a Stack of the generated items in place on every render, not only during
        /// prerendering, and that stack is drawn. With no template or no items it occupies nothing.
        /// </summary>
        protected virtual NSize DrawList(XElement element, IGraphics g, NRectangle rect)
        {
            var child = element.Elements().FirstOrDefault();
            if (child != null)
            {
                var items = DataGridHelper.GenerateListElements(element, child, bindings, inheritedAttributes);
                if (items.Count > 0)
                {
                    element.Name = "Stack";
                    element.RemoveAttributes();
                    element.ReplaceAll(items);
                    return DrawStack(element, g, rect);
                }
                return new NSize();
            }
            return new NSize();
        }

        /// <summary>
        /// Draws a tick and label every 20 units along the top edge and down the left edge in
        /// 7-point text, up to the rectangle's width and height.
        /// </summary>
        private void DrawRuler(IGraphics graphics, NRectangle rectangle)
        {
            for (float x = 0; x < rectangle.Width; x += 20)
            {
                graphics.DrawLine(x, 10, x, 15, ColorHelper.ToHexColor("black"), 1);
                graphics.DrawString(x.ToString(), new NFont { Size = 7 }, ColorHelper.ToHexColor("black"), x, 1, 50, HorizontalTextAlignment.Center, VerticalTextAlignment.Top);
            }

            for (float x = 0; x < rectangle.Height; x += 20)
            {
                graphics.DrawLine(1, x, 7, x, ColorHelper.ToHexColor("black"), 1);
                graphics.DrawString(x.ToString(), new NFont { Size = 7 }, ColorHelper.ToHexColor("black"), 8, x, 50, HorizontalTextAlignment.Left, VerticalTextAlignment.Center);
            }

        }
        #region paging

        /// <summary>
        /// Results of PrepareXmlPaging: the parts of the page, their measured sizes and the page
        /// count; TotalPages and FooterOnlyOnLastPage are set after construction.
        /// </summary>
        internal class PagingPrerenderInfo
        {
            public XElement Content;
            public XElement Header;
            public XElement Footer;
            public NSize HeaderSize;
            public NSize FooterSize;
            public int TotalPages;
            public bool FooterOnlyOnLastPage;

            public PagingPrerenderInfo(XElement content, XElement header, XElement footer, NSize headerSize, NSize footerSize)
            {
                Content = content;
                Header = header;
                Footer = footer;
                HeaderSize = headerSize;
                FooterSize = footerSize;
            }
        }
        #endregion
        /// <summary>
        /// Draws one page of a Page element without prerendering: headers at the rectangle origin,
        /// then footers measured with PreRendering on and drawn at the bottom. The content is
        /// shifted up by the section height times page, so page 0 shows the first section.
        /// Rectangle height 800, header 60 and footer 40 give a 700 section, and page 2 translates
        /// by -1400.
        /// </summary>
        public NSize DrawPage(XElement element, IGraphics g, NRectangle rectangle, int page)
        {
            var headers = element.Element("Page.Header");
            var footers = element.Element("Page.Footer");

            /*
                         <Page.Header>
                        </Page.Header>

                        <Page.Content>
                        </Page.Content>

                        <Page.Footer>
                        </Page.Footer>
             */
            var content = element.Elements().Where(x => !x.Name.ToString().StartsWith("Page.") || x.Name == "Page.Content").ToArray();

            NSize headerSize = new NSize(0, 0);
            NSize footerSize = new NSize(0, 0);
            try
            {
                // first render header
                if (headers != null)
                {
                    // Every header child is drawn at the same origin and only the last child's
                    // size is kept as headerSize.
                    foreach (XElement header in headers.Elements())
                    {
                        headerSize = DrawXElement(header, g, rectangle);
                    }
                }

                // then render footers
                if (footers != null)
                {
                    // The first footer pass only measures, so the real footer can be placed by its
                    // height.
                    g.PreRendering = true;
                    // first prerender footers
                    foreach (XElement footer in footers.Elements())
                    {
                        footerSize = DrawXElement(footer, g, rectangle);
                    }
                    g.PreRendering = false;

                    foreach (XElement footer in footers.Elements())
                    {
                        // The footer's top is rectangle.Height minus footer height, without adding
                        // rectangle.Top.
                        footerSize = DrawXElement(footer, g, new NRectangle(rectangle.Left, rectangle.Height - footerSize.Height, rectangle.Width, footerSize.Height));
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }

            // now render pages paging by using Page.Content
            if (content.Any())
            {
                float sectionHeight = rectangle.Height - headerSize.Height - footerSize.Height;

                // The translation is left on the surface when the method returns.
                g.Translate(0, -sectionHeight * page);
                foreach (var c in content)
                {
                    DrawXElement(c, g, new NRectangle(rectangle.Left, rectangle.Top, rectangle.Width, sectionHeight));
                }
            }
            // Always reports the full rectangle size, whatever the content used.
            return rectangle.Size;
        }
        #endregion
    }
}
