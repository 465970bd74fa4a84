// Stand-in for Syncfusion.SfNumericTextBox.XForms (Syncfusion's Xamarin controls are not served here and
// need a paid key). It holds the members the app calls, written from those calls.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public enum ValueChangeMode { OnKeyFocus, OnLostFocus }

    public class SfNumericTextBox : View
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfNumericTextBox)b).ValueChanged?.Invoke(b, EventArgs.Empty));

        public event EventHandler ValueChanged;

        public object Value { get { return GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public ValueChangeMode ValueChangeMode { get; set; }
        public string FormatString { get; set; }
        public int MaximumNumberDecimalDigits { get; set; }
        public bool SelectAllOnFocus { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public double FontSize { get; set; }
    }
}
