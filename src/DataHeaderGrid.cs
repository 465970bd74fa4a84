/*
 * Supplies fixed header, selection and grid-line styling to the data grid by overriding style
 * getters: grey header and black text, a fixed hex selection color, and horizontal lines only.
 */
using Xamarin.Forms;
using Syncfusion.SfDataGrid.XForms;

namespace PELRAZO
{
    internal class DataHeaderGrid : DataGridStyle
    {
        public override Color GetHeaderBackgroundColor()
        {
            return Color.FromHex("#DEDEDE");
        }

        public override Color GetHeaderForegroundColor()
        {
            return Color.Black;
        }

        public override Color GetSelectionBackgroundColor()
        {
            return Color.FromHex("#f8ebd9");
        }
        public override Color GetSelectionForegroundColor()
        {
            return Color.Black;
        }
        public override GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility.Horizontal;
        }
        public override float GetHeaderBorderWidth()
        {
            // A width of zero leaves the header cells without a border line.
            return 0;
        }
    }

}
