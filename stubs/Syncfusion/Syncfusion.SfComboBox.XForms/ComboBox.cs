// Stand-in for Syncfusion.SfComboBox.XForms (Syncfusion's Xamarin controls are not served here and need a
// paid key). It holds the members the app calls, written from those calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum MultiSelectMode { None, Token }
    public enum TokensWrapMode { None, Wrap }
    public enum DeleteButtonPlacement { Left, Right }

    public class TokenSettings
    {
        public double FontSize { get; set; }
        public double CornerRadius { get; set; }
        public double WidthRequest { get; set; }
        public double HeightRequest { get; set; }
        public Color DeleteButtonColor { get; set; }
        public bool IsCloseButtonVisible { get; set; }
        public DeleteButtonPlacement DeleteButtonPlacement { get; set; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public string Value { get; set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty = BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), "",
            coerceValue: (b, v) => v ?? "",
            propertyChanged: (b, o, n) => ((SfComboBox)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs { Value = (string)n }));

        int selectedIndex = -1;
        object selectedItem;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler Completed;

        public IEnumerable DataSource { get { return (IEnumerable)GetValue(DataSourceProperty); } set { SetValue(DataSourceProperty, value); } }
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public string DisplayMemberPath { get; set; }
        public string ImageMemberPath { get; set; }
        public bool IsEditableMode { get; set; }
        /// <summary>
        /// Setting this in this stub only stores the flag, while in Syncfusion's SfComboBox setting
        /// it opens or closes the drop-down list.
        /// </summary>
        public bool IsDropDownOpen { get; set; }
        public bool IsSelectedItemsVisibleInDropDown { get; set; }
        public double DropDownItemHeight { get; set; }
        public double DropDownCornerRadius { get; set; }
        public double TextSize { get; set; }
        public bool ShowBorder { get; set; } = true;
        public Color BorderColor { get; set; }
        public MultiSelectMode MultiSelectMode { get; set; }
        public TokensWrapMode TokensWrapMode { get; set; }
        public TokenSettings TokenSettings { get; set; }

        /// <summary>The chosen item; in token mode the collection of chosen items, null while none is chosen.</summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                if (MultiSelectMode == MultiSelectMode.None && value != null) Text = DisplayText(value);
            }
        }

        /// <summary>-1 clears the selection (the text stays); another index picks that item.</summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                if (value < 0) selectedItem = null;
                else Pick(value);
            }
        }

        public IList<object> Items
        {
            get { return DataSource == null ? new List<object>() : DataSource.Cast<object>().ToList(); }
        }

        public string DisplayText(object item)
        {
            if (item == null) return "";
            var prop = string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            return Convert.ToString(prop != null ? prop.GetValue(item) : item);
        }

        /// <summary>Chooses item n of the list, as a tap in the drop-down does; in token mode it joins the tokens.</summary>
        public void Pick(int n)
        {
            object item = Items[n];
            selectedIndex = n;
            if (MultiSelectMode == MultiSelectMode.Token)
            {
                var tokens = selectedItem as ObservableCollection<object> ?? new ObservableCollection<object>();
                if (!tokens.Contains(item)) tokens.Add(item);
                selectedItem = tokens;
            }
            else
            {
                SelectedItem = item;
            }
        }

        /// <summary>The end of typing, as the keyboard's return key reports it.</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
