// Stand-in for Syncfusion.SfDataGrid.XForms (Syncfusion's Xamarin controls are not served here and need a
// paid key). It holds the members the app calls, written from those calls; the few members marked "for
// the device" are what the screen and touch of a phone would do with the grid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.Data
{
    public enum SummaryType { CountAggregate, DoubleAggregate }
    public enum ListSortDirection { Ascending, Descending }
}

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { None, Auto, Star, LastColumnFill, SizeToHeader }
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum SelectionUnit { Row, Cell }
    public enum GridLinesVisibility { None, Horizontal, Vertical, Both }
    public enum Position { Top, Bottom }
    public enum VerticalOverScrollMode { Bounce, None }

    public class DataGridStyle
    {
        public virtual Color GetHeaderBackgroundColor() { return Color.Default; }
        public virtual Color GetHeaderForegroundColor() { return Color.Default; }
        public virtual Color GetSelectionBackgroundColor() { return Color.Default; }
        public virtual Color GetSelectionForegroundColor() { return Color.Default; }
        public virtual GridLinesVisibility GetGridLinesVisibility() { return GridLinesVisibility.Both; }
        public virtual float GetHeaderBorderWidth() { return 1; }
    }

    public class GridColumn
    {
        public string HeaderText { get; set; }
        public string MappingName { get; set; }
        public string Format { get; set; }
        public bool IsHidden { get; set; }
        public double Width { get; set; } = double.NaN;
        public double MinimumWidth { get; set; }
        public double MaximumWidth { get; set; } = double.NaN;
        public Thickness Padding { get; set; }
        public FontAttributes HeaderFontAttribute { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public LineBreakMode LineBreakMode { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
    }

    public class GridTextColumn : GridColumn { }

    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }

    public class GridSummaryColumn
    {
        public string Name { get; set; }
        public string MappingName { get; set; }
        public string Format { get; set; }
        public Syncfusion.Data.SummaryType SummaryType { get; set; }
    }

    public class GridTableSummaryRow
    {
        public string Title { get; set; }
        public bool ShowSummaryInRow { get; set; }
        public Position Position { get; set; }
        public ObservableCollection<GridSummaryColumn> SummaryColumns { get; } = new ObservableCollection<GridSummaryColumn>();
    }

    public class SortColumnDescription
    {
        public string ColumnName { get; set; }
        public Syncfusion.Data.ListSortDirection SortDirection { get; set; }
    }

    public class CellStyle
    {
        public Color BackgroundColor { get; set; } = Color.Default;
        public Color ForegroundColor { get; set; } = Color.Default;
    }

    public class QueryCellStyleEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public object CellValue { get; set; }
        public CellStyle Style { get; } = new CellStyle();
        public bool Handled { get; set; }
    }

    public class GridTappedEventArgs : EventArgs
    {
        public int RowIndex { get; set; }
        public object RowData { get; set; }
    }

    public class GridLongPressedEventArgs : EventArgs
    {
        /// <summary>The header counts as row 0, so the first data row is 1.</summary>
        public int RowIndex { get; set; }
        public object RowData { get; set; }
        public object Record { get; set; }
    }

    public class SfDataGrid : ContentView
    {
        readonly Dictionary<object, List<View>> cells = new Dictionary<object, List<View>>();
        object selectedItem;

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();
        public ObservableCollection<GridTableSummaryRow> TableSummaryRows { get; } = new ObservableCollection<GridTableSummaryRow>();
        public ObservableCollection<SortColumnDescription> SortColumnDescriptions { get; } = new ObservableCollection<SortColumnDescription>();
        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public event EventHandler<GridTappedEventArgs> GridTapped;
        public event EventHandler<GridLongPressedEventArgs> GridLongPressed;
        public event EventHandler<QueryCellStyleEventArgs> QueryCellStyle;

        public object ItemsSource { get; set; }
        public DataGridStyle GridStyle { get; set; } = new DataGridStyle();
        public SelectionMode SelectionMode { get; set; } = SelectionMode.None;
        public SelectionUnit SelectionUnit { get; set; }
        public ColumnSizer ColumnSizer { get; set; }
        /// <summary>
        /// Syncfusion's grid defaults this to true and builds columns from the items; here it
        /// defaults to false and no column is generated either way.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }
        /// <summary>
        /// Only stored here; Syncfusion's grid shows a busy indicator while it is true.
        /// </summary>
        public bool IsBusy { get; set; }
        /// <summary>
        /// Only stored here; no cell enters edit mode, unlike Syncfusion's grid.
        /// </summary>
        public bool AllowEditing { get; set; }
        public bool AllowDeleting { get; set; }
        public bool ShowColumnWhenGrouped { get; set; }
        public int FrozenColumnsCount { get; set; }
        public double RowHeight { get; set; }
        public VerticalOverScrollMode VerticalOverScrollMode { get; set; }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                SelectedItems.Clear();
                if (value != null) SelectedItems.Add(value);
            }
        }

        /// <summary>Draws the rows anew: template cells are made again for the current items.</summary>
        public void Refresh()
        {
            cells.Clear();
        }

        /// <summary>For the device: the rows in the order shown (SortColumnDescriptions applied).</summary>
        public IList<object> Rows
        {
            get
            {
                IEnumerable<object> rows = (ItemsSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
                IOrderedEnumerable<object> sorted = null;
                foreach (var d in SortColumnDescriptions)
                {
                    Func<object, object> key = r => ValueOf(r, d.ColumnName);
                    bool desc = d.SortDirection == Syncfusion.Data.ListSortDirection.Descending;
                    sorted = sorted == null
                        ? (desc ? rows.OrderByDescending(key) : rows.OrderBy(key))
                        : (desc ? sorted.ThenByDescending(key) : sorted.ThenBy(key));
                }
                return (sorted ?? rows).ToList();
            }
        }

        public static object ValueOf(object row, string path)
        {
            object value = row;
            foreach (string name in (path ?? "").Split('.'))
            {
                if (value == null) return null;
                var prop = value.GetType().GetProperty(name);
                if (prop != null) { value = prop.GetValue(value); continue; }
                var field = value.GetType().GetField(name);
                value = field?.GetValue(value);
            }
            return value;
        }

        /// <summary>For the device: the text of a text cell, with the column's format.</summary>
        public string CellText(object row, GridColumn column)
        {
            object value = ValueOf(row, column.MappingName);
            if (value is IFormattable f && !string.IsNullOrEmpty(column.Format)) return f.ToString(column.Format, CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>For the device: the style the app gives a cell through QueryCellStyle.</summary>
        public CellStyle CellStyleOf(object row, int rowIndex, int columnIndex)
        {
            // The style comes back whether or not a handler sets Handled, while Syncfusion's grid
            // applies a QueryCellStyle style only when Handled is set to true.
            var args = new QueryCellStyleEventArgs { RowIndex = rowIndex + 1, ColumnIndex = columnIndex, CellValue = ValueOf(row, Columns[columnIndex].MappingName) };
            QueryCellStyle?.Invoke(this, args);
            return args.Style;
        }

        /// <summary>For the device: the views of a row's template cells, made from CellTemplate once per row.</summary>
        public IList<View> CellViews(object row)
        {
            if (!cells.TryGetValue(row, out var views))
            {
                views = new List<View>();
                foreach (var column in Columns.OfType<GridTemplateColumn>().Where(c => !c.IsHidden && c.CellTemplate != null))
                {
                    var view = (View)column.CellTemplate.CreateContent();
                    view.BindingContext = row;
                    view.Parent = this;
                    views.Add(view);
                }
                cells[row] = views;
            }
            return views;
        }

        /// <summary>For the device: the summary rows' titles, each placeholder filled from its summary column.</summary>
        public IList<string> SummaryTexts
        {
            get
            {
                var rows = Rows;
                var texts = new List<string>();
                foreach (var summaryRow in TableSummaryRows)
                {
                    string title = summaryRow.Title ?? "";
                    foreach (var c in summaryRow.SummaryColumns)
                    {
                        // Only {Count} and {Sum} are filled; Syncfusion also fills {Average},
                        // {Max} and {Min} for a DoubleAggregate, which stay as written here.
                        string value = c.SummaryType == Syncfusion.Data.SummaryType.CountAggregate
                            ? (c.Format ?? "").Replace("{Count}", rows.Count(r => ValueOf(r, c.MappingName) != null).ToString())
                            : (c.Format ?? "").Replace("{Sum}", rows.Sum(r => Convert.ToDouble(ValueOf(r, c.MappingName) ?? 0)).ToString(CultureInfo.CurrentCulture));
                        title = title.Replace("{" + c.Name + "}", value);
                    }
                    texts.Add(title);
                }
                return texts;
            }
        }

        /// <summary>For the device: a tap on data row n (from 0); it selects the row where the selection mode allows.</summary>
        public void TapRow(int n)
        {
            object row = Rows[n];
            // No SelectionChanging or SelectionChanged event is raised here, unlike Syncfusion's
            // grid.
            if (SelectionMode == SelectionMode.Multiple)
            {
                if (!SelectedItems.Remove(row)) SelectedItems.Add(row);
                selectedItem = SelectedItems.FirstOrDefault();
            }
            else if (SelectionMode == SelectionMode.SingleDeselect && row == selectedItem)
            {
                SelectedItem = null;
            }
            else if (SelectionMode != SelectionMode.None)
            {
                SelectedItem = row;
            }
            GridTapped?.Invoke(this, new GridTappedEventArgs { RowIndex = n + 1, RowData = row });
        }

        /// <summary>For the device: a long press on data row n (from 0).</summary>
        public void LongPressRow(int n)
        {
            object row = Rows[n];
            GridLongPressed?.Invoke(this, new GridLongPressedEventArgs { RowIndex = n + 1, RowData = row, Record = row });
        }
    }
}
