/*
 * Turns a grid-style XML element and its bound data into a flat list of layout XElements: an
 * optional header Grid, then one Grid of Label cells per data row, with optional group template
 * copies before each group and nested sub-grid Stacks and footer elements after each row.
 * GenerateDataGridElements resolves the Source collection from a dictionary or an object, sorts
 * and groups it, and hands the rows to CreateRows. CreateRows calls CreateDataGridRow for each row
 * and recurses into GenerateDataGridElements for the Data sub-table. Row values are read through
 * ReadValueFromObject, which indexes dictionaries by key and reads other objects through a
 * per-type property cache shared by all calls. GenerateListElements instead clones an item
 * template per element and gives each clone an indexed BindingContext.
 */
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;

namespace PrisaRix.Templates
{
    /// <summary>
    /// Holds no state except the static reflection cache, which nothing shown here clears.
    /// </summary>
    internal static class DataGridHelper
    {
        /// <summary>
        /// One parsed Sort entry; Ascending is false only when the entry's second word is desc, in
        /// any letter case.
        /// </summary>
        private record SortingInfo(string Column, bool Ascending);

        /// <summary>
        /// Builds one Grid for a data row, with a Label for each visible column whose Value names a
        /// field with a non-null value. Grid.Column counts only visible columns, which matches the
        /// header and the width list. It also advances when a cell is skipped, so a missing value
        /// leaves a gap rather than shifting later cells left. CreateRows drops the Grid when no
        /// Label was added.
        /// </summary>
        public static XElement CreateDataGridRow(IEnumerable<XElement> columnsElemnts, string columnWidths, Thickness rowsSpacing, string showGrid, object dataRow, IList<XAttribute>? inheritedAttributes, AttributeHelper attributeHelper)
        {
            var result = new XElement("Grid");
            result.Add(new XAttribute("Columns", columnWidths));
            result.Add(new XAttribute("CellMargin", rowsSpacing.ToString()));
            result.Add(new XAttribute("ShowGrid", showGrid));

            int columnNumber = 0;

            foreach (var columnElement in columnsElemnts)
            {
                bool isVisible = attributeHelper.GetResponsiveBoolAttribute("IsVisible", columnElement, inheritedAttributes, true);
                if (isVisible)
                {
                    var valueProperty = AttributeHelper.GetStringAttribute("Value", columnElement, null, "");

                    // A visible column without a Value still takes a slot: it adds no Label but
                    // still advances columnNumber.
                    if (valueProperty?.Length > 0)
                    {
                        object? fieldValue = ReadValueFromObject(dataRow, valueProperty);

                        // Null also covers a property the row type does not have. A missing
                        // dictionary key comes back as an empty string and still renders a Label.
                        if (fieldValue != null)
                        {
                            var hAlign = AttributeHelper.GetAttributeOrDefault("HAlign", columnElement, null, "Left");
                            var format = AttributeHelper.GetAttributeOrDefault("Format", columnElement, null, "");
                            var fontSize = AttributeHelper.GetFloatAttribute("FontSize", columnElement, inheritedAttributes, 10f);
                            var bold = AttributeHelper.GetBoolAttribute("FontBold", columnElement, inheritedAttributes, false);
                            var wordWrap = attributeHelper.GetResponsiveAttributeOrDefault("Wrap", columnElement, null, "NoWrap");

                            // ValueVisible is evaluated only for dictionary rows; for other row
                            // types it is ignored and the Label stays visible.
                            var valueVisibleBindingElem = attributeHelper.GetResponsiveAttributeOrDefault("ValueVisible", columnElement, null, "");

                            var resultColumn = new XElement("Label");
                            resultColumn.Add(new XAttribute("FontSize", fontSize));
                            resultColumn.Add(new XAttribute("FontBold", bold));
                            resultColumn.Add(new XAttribute("HAlign", hAlign.Value));
                            resultColumn.Add(new XAttribute("Wrap", wordWrap.Value));
                            resultColumn.Add(new XAttribute("Grid.Column", columnNumber));

                            if (valueVisibleBindingElem.Value?.Length > 0)
                            {
                                if (dataRow is Dictionary<string, object> binding)
                                {
                                    try
                                    {
                                        var valueVisibleBinding = AttributeHelper.ResolveTextBinding(null, valueVisibleBindingElem, binding, null, CultureInfo.InvariantCulture);
                                        // The first character of the resolved text is dropped
                                        // before evaluation. Any failure in resolving or
                                        // evaluating hides the cell instead of aborting the row.
                                        var exp = new ExpressionEvaluation.ExpressionEval(valueVisibleBinding.Substring(1));
                                        resultColumn.Add(new XAttribute("IsVisible", exp.EvaluateBool()));
                                    }
                                    catch
                                    {
                                        resultColumn.Add(new XAttribute("IsVisible", false));
                                    }
                                }
                            }
                            else if (!isVisible)
                            {
                                resultColumn.Add(new XAttribute("IsVisible", false));
                            }

                            // Format is applied only to IFormattable values such as numbers and
                            // dates, using the current culture because the provider is null; other
                            // values use their default string conversion. For example, 1234.5 with
                            // Format N2 gives 1,234.50 under an English culture.
                            if (format.Value.Length > 0 && fieldValue is IFormattable formattable)
                            {
                                resultColumn.Add(new XAttribute("Text", formattable.ToString(format.Value, null)));
                            }
                            else
                            {
                                resultColumn.Add(new XAttribute("Text", fieldValue ?? ""));
                            }

                            result.Add(resultColumn);
                        }
                    }

                    columnNumber++;
                }
            }

            return result;
        }

        /// <summary>
        /// Maps each row type to its public instance properties by exact, case-sensitive name; it
        /// is filled lazily and shared by row building, sorting and grouping.
        /// </summary>
        static Dictionary<Type, Dictionary<string, PropertyInfo>> cachedRelfectionObjects = new Dictionary<Type, Dictionary<string, PropertyInfo>>();
        /// <summary>
        /// Reads one named field of a row: dictionaries are indexed by key, and other objects by
        /// public property through the cache. A dictionary missing the key yields an empty string,
        /// while an object lacking the property yields null, so the two row kinds differ in whether
        /// a Label is produced.
        /// </summary>
        private static object? ReadValueFromObject(object dataRow, string valueProperty)
        {
            Dictionary<string, PropertyInfo>? propertiCache = null;

            // The cache is filled only for non-dictionary rows, the first time each runtime type
            // is seen.
            if (dataRow is not IDictionary<string, object?>)
            {
                if (cachedRelfectionObjects.ContainsKey(dataRow.GetType()))
                {
                    propertiCache = cachedRelfectionObjects[dataRow.GetType()];
                }
                else
                {
                    propertiCache = dataRow.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).ToDictionary(k => k.Name, v => v);

                    cachedRelfectionObjects[dataRow.GetType()] = propertiCache;
                }
            }

            object? fieldValue = null;

            if (dataRow is IDictionary<string, object?> dictionary)
            {
                try
                {
                    fieldValue = dictionary[valueProperty];
                }
                catch (Exception)
                {
                    fieldValue = string.Empty;
                }
            }
            else
            {
                if (propertiCache != null && propertiCache.TryGetValue(valueProperty, out var property))
                {
                    fieldValue = property.GetValue(dataRow);
                }
            }

            return fieldValue;
        }

        /// <summary>
        /// Builds the header Grid with one vertically centred Label per visible column, showing
        /// that column's Title. Cell margin is fixed at 2, and Height and Background are set only
        /// when given. Visibility here is evaluated without inherited attributes, unlike in data
        /// rows.
        /// </summary>
        public static XElement CreateDataGridHeader(IEnumerable<XElement> columnsElements, string showHeaderGrid, float? headersHeight, string? headersBackground, string columnWidths, AttributeHelper attributeHelper)
        {
            var result = new XElement("Grid");
            result.Add(new XAttribute("Columns", columnWidths));
            result.Add(new XAttribute("CellMargin", 2));
            result.Add(new XAttribute("ShowGrid", showHeaderGrid));
            if (headersHeight.HasValue)
            {
                result.Add(new XAttribute("Height", headersHeight));
            }
            if (headersBackground != null)
            {
                result.Add(new XAttribute("Background", headersBackground));
            }

            int columnNumber = 0;

            foreach (var columnElement in columnsElements)
            {
                var title = AttributeHelper.GetStringAttribute("Title", columnElement, null, "");
                bool isVisible = attributeHelper.GetResponsiveBoolAttribute("IsVisible", columnElement, null, true);

                if (isVisible)
                {
                    var resultColumn = new XElement("Label");
                    resultColumn.Add(new XAttribute("VAlign", "Center"));
                    var hAlign = AttributeHelper.GetAttributeOrDefault("HAlign", columnElement, null, "Left");
                    resultColumn.Add(new XAttribute("HAlign", hAlign.Value));
                    resultColumn.Add(new XAttribute("Grid.Column", columnNumber));
                    resultColumn.Add(new XAttribute("Text", title));
                    result.Add(resultColumn);
                    columnNumber++;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the header, group and row elements in display order. The result is an empty
        /// list, with no header, when Source is unset or absent from a dictionary binding. For
        /// object bindings, Source names a public property matched without regard to letter case.
        /// </summary>
        public static List<XElement> GenerateDataGridElements(XElement element, object bindings, IList<XAttribute>? inheritedAttributes, AttributeHelper attributeHelper)
        {
            var rowsElements = new List<XElement>();

            var gridColumns = element.Elements().Where(x => x.Name == "Column");
            // Widths come only from visible columns, in order, defaulting to 0, so the list lines
            // up with the Grid.Column numbers used by the header and the rows. For example,
            // visible widths 100 and 50* give Columns "100,50*".
            var gridColumnWidths = string.Join(",", gridColumns.Where(x => attributeHelper.GetResponsiveBoolAttribute("IsVisible", x, null, true)).Select(x => AttributeHelper.GetAttributeOrDefault("Width", x, null, "0").Value));

            var valueSource = AttributeHelper.GetAttributeOrDefault("Source", element, null, "");
            if (string.IsNullOrEmpty(valueSource.Value))
            {
                return new List<XElement>(0);
            }

            ICollection? data;

            if (bindings is IDictionary)
            {
                var bndDict = (IDictionary<string, object>)bindings;

                if (!bndDict.ContainsKey(valueSource.Value))
                {
                    return new List<XElement>(0);
                }
                data = bndDict[valueSource.Value] as ICollection;
            }
            else
            {
                var propertyInfo = bindings.GetType().GetProperty(valueSource.Value, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);

                data = propertyInfo?.GetValue(bindings) as ICollection;
            }

            // Each row Grid receives this as its CellMargin; without RowsSpacing it is parsed from
            // 2.
            var rowsSpacing = attributeHelper.GetResponsiveThicknessAttribute("RowsSpacing", element, null, Thickness.Parse("2"));

            var subGridElem = element.Element("Data");
            // Both elements are optional; a null disables the sub-grid or the footer in
            // CreateRows.
            var lineFooterTemplate = element.Element("LineFooter");

            // The header is added before the data check, so a grid whose Source resolves to null
            // or to a non-collection still shows its titles.
            if (AttributeHelper.GetBoolAttribute("ShowHeaders", element, null, true))
            {
                var headersBackgroundAttr = AttributeHelper.GetAttributeOrDefaultNull("HeadersBackground", element, null, null);
                var headersHeight = AttributeHelper.GetFloatAttributeNull("HeadersHeight", element, null);
                var showHeaderGridAttr = attributeHelper.GetResponsiveStringAttribute("ShowHeaderGrid", element, null, "All");

                var headerElement = CreateDataGridHeader(gridColumns, showHeaderGridAttr, headersHeight, headersBackgroundAttr?.Value, gridColumnWidths, attributeHelper);

                rowsElements.Add(headerElement);
            }

            var showGridAttr = attributeHelper.GetResponsiveStringAttribute("ShowGrid", element, null, "All");

            if (data == null)
            {
                return rowsElements;
            }

            var sortAttr = attributeHelper.GetResponsiveAttributeOrDefaultNull("Sort", element, null, null);


            if (sortAttr != null && sortAttr.Value != null)
            {
                // Sort syntax is a comma list of "Column [desc]", for example "Name,Age desc".
                // Anything other than "desc" after the space sorts ascending. Entries are
                // trimmed, so a space after a comma is ignored.
                var sortingInfos = sortAttr.Value.Split(',').Select(x =>
               {
                   var splitted = x.Trim().Split(' ');
                   return new SortingInfo(splitted[0], splitted.Length < 2 || !splitted[1].Trim().Equals("desc", StringComparison.OrdinalIgnoreCase));
               }).ToArray();
                // Sorting copies the items into a new list, so the bound collection itself is not
                // reordered.
                data = SortData(data, sortingInfos);
            }

            var groupAttr = attributeHelper.GetResponsiveAttributeOrDefaultNull("Group", element, null, null);

            if (groupAttr != null && groupAttr.Value != null)
            {
                // Braces are trimmed, so both Category and {Category} name the grouping field.
                // Sorting runs first, so items keep their sorted order within each group.
                var groupedData = GroupData(data, groupAttr.Value.Trim('{', '}'));

                var template = element.Element("GroupTemplate");

                foreach (var groupItem in groupedData)
                {
                    if (template != null)
                    {
                        // Only the first child of GroupTemplate is copied, once per group, with
                        // the group key string as its BindingContext; the template must have at
                        // least one child.
                        var groupElement = new XElement(template.Elements().First());

                        groupElement.Add(new XAttribute("BindingContext", groupItem.Key));
                        rowsElements.Add(groupElement);
                    }

                    // Without a GroupTemplate, the groups follow one another with no separating
                    // element.
                    CreateRows(groupItem.Value, inheritedAttributes, attributeHelper, rowsElements, gridColumns, gridColumnWidths, rowsSpacing, subGridElem, lineFooterTemplate, showGridAttr);
                }
            }
            else
            {
                CreateRows(data, inheritedAttributes, attributeHelper, rowsElements, gridColumns, gridColumnWidths, rowsSpacing, subGridElem, lineFooterTemplate, showGridAttr);
            }

            return rowsElements;
        }

        /// <summary>
        /// For each non-null item, appends in this order: its row Grid (only if some Label was
        /// produced), a sub-grid Stack, then the footer elements.
        /// </summary>
        private static void CreateRows(ICollection data, IList<XAttribute>? inheritedAttributes, AttributeHelper attributeHelper, List<XElement> rowElements, IEnumerable<XElement> columnsElements, string columnWidths, Thickness rowsSpacing, XElement? subGridElem, XElement? lineFooterTemplate, string showGridAttr)
        {
            foreach (var dataRow in data)
            {
                if (dataRow != null)
                {
                    var rowElement = CreateDataGridRow(columnsElements, columnWidths, rowsSpacing, showGridAttr, dataRow, inheritedAttributes, attributeHelper);

                    if (rowElement.HasElements)
                    {
                        rowElements.Add(rowElement);
                    }

                    if (subGridElem?.HasElements == true)
                    {
                        // A sub-table is built for every row, and the footer still follows it.
                        // The row is passed as the bindings, so Source in the Data
                        // element is resolved against it, which requires it to be a dictionary or
                        // to expose the named property.
                        var subGridRows = GenerateDataGridElements(subGridElem, dataRow, inheritedAttributes, attributeHelper);
                        var subGridRowsStackElement = new XElement("Stack", subGridRows);
                        // Margin on the Data element is copied onto the Stack only when it is
                        // non-empty.
                        var marginAttr = AttributeHelper.GetAttributeOrDefault("Margin", subGridElem, null, "");

                        if (marginAttr?.Value?.Length > 0)
                        {
                            subGridRowsStackElement.Add(new XAttribute("Margin", marginAttr.Value));
                        }

                        rowElements.Add(subGridRowsStackElement);
                    }

                    if (lineFooterTemplate != null && lineFooterTemplate.Elements().Any())
                    {
                        // The footer's own child elements are added, not copies, so every row
                        // receives the same instances.
                        rowElements.AddRange(lineFooterTemplate.Elements());
                    }
                }
            }
        }

        /// <summary>
        /// Produces list item elements that refer to their data by index instead of carrying
        /// values: each item gets BindingContext Source[i]. The binding must be a dictionary that
        /// contains Source, and its value must be an ICollection; otherwise the result is empty.
        /// Sort uses the same syntax as in the grid but is read without responsive handling.
        /// </summary>
        public static List<XElement> GenerateListElements(XElement element, XElement itemsTemplate, IDictionary<string, object> bindings, IList<XAttribute>? inheritedAttributes)
        {
            var rowsElements = new List<XElement>();

            var valueSource = AttributeHelper.GetAttributeOrDefault("Source", element, null, "");
            if (string.IsNullOrEmpty(valueSource.Value))
            {
                return rowsElements;
            }

            if (!bindings.ContainsKey(valueSource.Value))
            {
                return rowsElements;
            }

            var data = bindings[valueSource.Value] as ICollection;

            if (data == null)
            {
                return rowsElements;
            }

            var sortAttr = AttributeHelper.GetAttributeOrDefaultNull("Sort", element, null, null);


            if (sortAttr != null && sortAttr.Value != null)
            {
                var sortingInfos = sortAttr.Value.Split(',').Select(x =>
               {
                   var splitted = x.Trim().Split(' ');
                   return new SortingInfo(splitted[0], splitted.Length < 2 || !splitted[1].Trim().Equals("desc", StringComparison.OrdinalIgnoreCase));
               }).ToArray();

                // The sorted list is written back into bindings, so the Source[i] indices set
                // below point at items in sorted order when they are resolved later; this changes
                // the caller's dictionary.
                bindings[valueSource.Value] = SortData(data, sortingInfos);
                data = bindings[valueSource.Value] as ICollection;
            }

            for (int i = 0; i < data.Count; i++)
            {
                XElement resultElement;

                // A Template wrapper contributes each of its children per item, so two children
                // and three items give six elements; any other element is cloned itself once per
                // item.
                if (itemsTemplate.Name == "Template")
                {
                    foreach (var collerctionItem in itemsTemplate.Elements())
                    {
                        resultElement = new XElement(collerctionItem);
                        resultElement.Add(new XAttribute("BindingContext", $"{valueSource.Value}[{i}]"));
                        rowsElements.Add(resultElement);
                    }
                }
                else
                {
                    resultElement = new XElement(itemsTemplate);
                    resultElement.Add(new XAttribute("BindingContext", $"{valueSource.Value}[{i}]"));
                    rowsElements.Add(resultElement);
                }
            }


            return rowsElements;
        }

        /// <summary>
        /// Buckets items by the string form of their group field. Null values, missing fields and
        /// read failures all fall into the empty-string group. Items keep their incoming order
        /// within each bucket.
        /// </summary>
        private static Dictionary<string, List<object>> GroupData(ICollection data, string groupColumn)
        {
            var groupedData = new Dictionary<string, List<object>>();

            foreach (var msg in data)
            {
                string groupValue;
                try
                {
                    groupValue = ReadValueFromObject(msg, groupColumn)?.ToString() ?? string.Empty;
                }
                catch (Exception)
                {
                    groupValue = string.Empty;
                }

                if (!groupedData.TryGetValue(groupValue, out var group))
                {
                    group = new List<object>();
                    groupedData[groupValue] = group;
                }

                group.Add(msg);
            }

            return groupedData;
        }

        /// <summary>
        /// Returns a new List&lt;object&gt; ordered by each SortingInfo in turn, with later keys
        /// only breaking ties. Nulls come first when ascending and last when descending.
        /// </summary>
        private static ICollection SortData(ICollection data, SortingInfo[] sortColumns)
        {
            var sortedData = data.Cast<object>().ToList();

            sortedData.Sort((x, y) =>
            {
                foreach (var sortInfo in sortColumns)
                {
                    try
                    {
                        var xValue = ReadValueFromObject(x, sortInfo.Column);
                        var yValue = ReadValueFromObject(y, sortInfo.Column);

                        if (xValue == null && yValue == null)
                        {
                            continue;
                        }
                        else if (xValue == null)
                        {
                            return sortInfo.Ascending ? -1 : 1;
                        }
                        else if (yValue == null)
                        {
                            return sortInfo.Ascending ? 1 : -1;
                        }

                        // Values of types that cannot be compared, such as an int and a string,
                        // throw here; the exception is caught and the next key decides. List.Sort
                        // is not stable, so items equal on all keys may change order.
                        int result = Comparer<object>.Default.Compare(xValue, yValue);

                        if (result != 0)
                        {
                            return sortInfo.Ascending ? result : -result;
                        }
                    }
                    catch
                    {
                        // ignoring this
                    }
                }

                return 0;
            });

            return sortedData;
        }
    }
}
