/*
 * Computes the rectangles of a layout grid's cells within a parent rectangle. It either reads a
 * stored list of Cell elements or splits the parent width among Columns and the element Height
 * among Rows. Columns are laid out left to right and, within each column, rows top to bottom, so
 * the returned list is ordered column by column. Each computed GridCell carries its row, column,
 * rectangle and the shared CellMargin.
 */
using System.Globalization;
using System.Xml.Linq;

namespace PrisaRix.Templates
{
    /// <summary>
    /// Position and area of one grid cell; GetGridCellSizes never sets IsAutoHeight.
    /// </summary>
    public class GridCell
    {
        public int Row;
        public int Column;
        public NRectangle Rect;
        public Thickness Margin;
        public bool IsAutoHeight;
    }

    public static class GridRenderHelper
    {
        /// <summary>
        /// When isPreRendered and a Grid.Cells child exists, its Cell entries are returned as
        /// stored, with Row and Column defaulting to 0. Area and Margin are required, or an
        /// exception is thrown, and neither scaleFactor nor attributes are applied to these cells.
        /// Otherwise the cells are computed.
        /// </summary>
        public static List<GridCell> GetGridCellSizes(XElement element, NRectangle parentRect, IList<XAttribute>? inheritedAttributes, bool isPreRendered, float scaleFactor, AttributeHelper attributeHelper)
        {
            var gridCellSizes = new List<GridCell>();

            if (isPreRendered)
            {
                var preRenderedCells = element.Elements().Where(x => x.Name == "Grid.Cells").FirstOrDefault();

                if (preRenderedCells != null)
                {
                    var cells = preRenderedCells.Elements();
                    gridCellSizes.Capacity = cells.Count();
                    foreach (var cell in cells)
                    {
                        if (cell.Name == "Cell")
                        {
                            gridCellSizes.Add(new GridCell()
                            {
                                Column = (int?)cell.Attribute("Column") ?? 0,
                                Row = (int?)cell.Attribute("Row") ?? 0,
                                Rect = NRectangle.Parse(cell.Attribute("Area")?.Value ?? throw new Exception("Area cannot be null")),
                                Margin = Thickness.Parse(cell.Attribute("Margin")?.Value ?? throw new Exception("Margin cannot be null"))
                            });
                        }
                    }

                    return gridCellSizes;
                }
            }

            float left = parentRect.Left;
            float top = parentRect.Top;

            List<string> columnsList = new List<string>();
            List<string> rowsList = new List<string>();

            var margin = attributeHelper.GetResponsiveThicknessAttribute("CellMargin", element, inheritedAttributes, Thickness.Zero);

            // I use responsive here to get things like [ResponsiveOrientation] to work
            var columnsAttr = attributeHelper.GetResponsiveAttributeOrDefaultNull("Columns", element);
            if (columnsAttr != null)
            {
                columnsList.AddRange(columnsAttr.Value.Split(','));
            }

            // I use responsive here to get things like [ResponsiveOrientation] to work
            var rowsAttr = attributeHelper.GetResponsiveAttributeOrDefaultNull("Rows", element);
            if (rowsAttr != null)
            {
                rowsList.AddRange(rowsAttr.Value.Split(','));
            }

            // Height is the whole element height, used for Auto rows, star rows and the single row
            // when no Rows are given. It is 0 when absent and, unlike fixed column widths, is not
            // multiplied by scaleFactor.
            var elemHeight = float.Parse(AttributeHelper.GetAttributeOrDefault("Height", element, inheritedAttributes, "0").Value, CultureInfo.InvariantCulture);

            if (rowsList.Count > 0 && columnsList.Count == 0)
            {
                //We default to single column if we have multiple rows because XAML works this way
                columnsList.Add("100*");
            }

            // Fixed widths are parsed with the invariant culture and may have decimals, as in
            // the later parse. Star columns share what remains as
            // percentages, for example width 300, "100,50*" gives 100 and 100.
            float fixedWidth = columnsList.Where(c => !c.EndsWith('*')).Select(c => float.Parse(c, CultureInfo.InvariantCulture)).Sum();
            fixedWidth *= scaleFactor;

            gridCellSizes.Capacity = columnsList.Count * rowsList.Count;

            for (int columnNum = 0; columnNum <= columnsList.Count - 1; columnNum++)
            {
                // Each column restarts at the parent top, so rows stack independently within every
                // column.
                top = parentRect.Top;
                float gridCellWidth;

                if (columnsList[columnNum].EndsWith('*'))
                {
                    // A star value is a percentage of the remaining width, not a weight: 50* and
                    // 50* fill it, while 1* takes only one percent.
                    gridCellWidth = (parentRect.Width - fixedWidth) * (float.Parse(columnsList[columnNum].Substring(0, columnsList[columnNum].Length - 1), CultureInfo.InvariantCulture) / 100);
                }
                else
                {
                    // Fixed widths are scaled and capped at the parent width.
                    gridCellWidth = MathF.Min(parentRect.Width, (float.Parse(columnsList[columnNum], CultureInfo.InvariantCulture) * scaleFactor));
                }

                if (rowsList.Count > 0)
                {
                    for (int rowNum = 0; rowNum <= rowsList.Count - 1; rowNum++)
                    {
                        float gridCellHeight;
                        if (rowsList[rowNum].EndsWith('*'))
                        {
                            // Star rows are percentages of the element height itself, because
                            // fixed rows are not subtracted first: Height 200 with rows "50,50*"
                            // gives 50 and 100.
                            gridCellHeight = elemHeight * (float.Parse(rowsList[rowNum].Substring(0, rowsList[rowNum].Length - 1), CultureInfo.InvariantCulture) / 100);
                        }
                        else if (rowsList[rowNum] == "Auto")
                        {
                            // Auto gives the full element height.
                            gridCellHeight = elemHeight;
                        }
                        else
                        {
                            gridCellHeight = float.Parse(rowsList[rowNum], CultureInfo.InvariantCulture);

                            // A fixed row is capped at the element height only when a height is
                            // set.
                            if (elemHeight > 0 && gridCellHeight > elemHeight)
                            {
                                gridCellHeight = elemHeight;
                            }
                        }

                        gridCellSizes.Add(new GridCell()
                        {
                            Column = columnNum,
                            Row = rowNum,
                            Rect = new NRectangle(left, top, gridCellWidth, gridCellHeight),
                            Margin = margin
                        });
                        top += gridCellHeight;
                    }
                }
                else
                {

                    // With no Rows, each column gets a single cell in row 0 with the element
                    // height; with neither Rows nor Columns, the list stays empty.
                    gridCellSizes.Add(new GridCell()
                    {
                        Column = columnNum,
                        Row = 0,
                        Rect = new NRectangle(left, top, gridCellWidth, elemHeight),
                        Margin = margin
                    });
                }

                left += gridCellWidth;
            }

            return gridCellSizes;
        }
    }
}
