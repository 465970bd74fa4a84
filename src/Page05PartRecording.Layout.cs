/*
 * Builds the whole page in code. InitializeComponent creates a root grid with a status strip above
 * the content, then places an input panel and a count panel side by side in a grid that scrolls
 * horizontally. Each Create helper builds one section and stores its controls in the fields, so
 * the event handlers wired here, such as PartCompletedClicked, the Confirm handlers and the
 * long-press handlers, can read and update them. The page's BindingContext is a fresh
 * ErrorDetailCollection, which supplies the part combo box's PartCollection. Every control field
 * stays null until InitializeComponent has run.
 */
using System;
using Xamarin.Forms;
using Syncfusion.XForms.TextInputLayout;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Graphics;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.SfDataGrid.XForms;
using PELRAZO.Models.Collections;


namespace PELRAZO
{
    public partial class Page05PartRecording : PageBase
    {
        #region fields

        /// <summary>
        /// Assigned in InitializeComponent and used as the page's BindingContext, so relative
        /// binding paths such as "PartCollection" resolve against this instance.
        /// </summary>
        ErrorDetailCollection errorDetailCollection;

        Label lblConnectionStatus;
        Label lblContext1;
        Label lblContext2;
        Label lblContainerCount;

        SfComboBox cmbPart;

        /// <summary>
        /// Each SfTextInputLayout wraps the Entry declared after it: the layout carries the hint
        /// and visibility, and the Entry holds the typed text.
        /// </summary>
        SfTextInputLayout SerialNumber;
        Entry txtSerialNumber;
        SfTextInputLayout Machine;
        Entry txtMachine;
        SfTextInputLayout Tool;
        Entry txtTool;
        SfTextInputLayout AcceptanceBy;
        Entry txtAcceptanceBy;
        SfTextInputLayout ProductionNumber;
        Entry txtProductionNumber;
        SfTextInputLayout DeliveryNumber;
        Entry txtDeliveryNumber;
        SfTextInputLayout VendorNumber;
        Entry txtVendorNumber;
        SfTextInputLayout PackNumber;
        Entry txtPackNumber;
        SfTextInputLayout PacktypeNumber;
        Entry txtPacktypeNumber;
        SfTextInputLayout ChargeNumber;
        Entry txtChargeNumber;
        SfTextInputLayout EntryNumber;
        Entry txtEntryNumber;
        SfTextInputLayout RefNumber;
        Entry txtRefNumber;

        /// <summary>
        /// Count panel grid built by CreateCountPanel, holding the four count columns, the commit
        /// button and the parts table.
        /// </summary>
        Grid CGrid;

        /// <summary>
        /// Each count category is a button, a borderless input layout and a numeric box, created in
        /// CreateCountPanel and styled and wired by CreateCountColumn.
        /// </summary>
        SfButton btnOK;
        SfTextInputLayout sftOKCount;
        SfNumericTextBox txtOKCount;
        SfButton btnReworkOK;
        SfTextInputLayout sftReworkOKCount;
        SfNumericTextBox txtReworkOKCount;
        SfButton btnReworkNOK;
        SfTextInputLayout sftReworkNOKCount;
        SfNumericTextBox txtReworkNOKCount;
        SfButton btnNOK;
        SfTextInputLayout sftNOKCount;
        SfNumericTextBox txtNOKCount;
        SfButton btnCommit;

        /// <summary>
        /// Read-only table of recorded parts, configured in CreatePartsGridFrame.
        /// </summary>
        SfDataGrid GridParts;

        #endregion

        #region layout

        /// <summary>
        /// Builds the full tree and assigns it to Content, replacing any earlier content and
        /// binding context. The status row is fixed at 30 high and the content row takes the rest.
        /// The input panel is added to mainGrid without a column, so it sits in column 0, which is
        /// 330 wide. The count panel sets itself to column 1, the star column.
        /// </summary>
        private void InitializeComponent()
        {
            errorDetailCollection = new ErrorDetailCollection();

            Title = "Prüfteil-Datenerfassung";
            NavigationPage.SetHasNavigationBar(this, true);
            BindingContext = errorDetailCollection;

            var rootGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            lblConnectionStatus = new Label
            {
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.End,
                Text = "Verbindungsstatus wird ermittelt..."
            };
            var statusFrame = new Frame
            {
                Padding = new Thickness(2, 4, 10, 2),
                CornerRadius = 0,
                BackgroundColor = Color.FromHex("#FAFAFA"),
                Content = lblConnectionStatus
            };
            Grid.SetRow(statusFrame, 0);
            rootGrid.Children.Add(statusFrame);

            var contentStack = new StackLayout
            {
                Padding = new Thickness(25, 10, 25, 25)
            };
            Grid.SetRow(contentStack, 1);

            lblContext1 = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Text = "Kontext"
            };
            contentStack.Children.Add(lblContext1);

            lblContext2 = new Label
            {
                Margin = new Thickness(0, 2, 0, 10),
                Text = "Kontext"
            };
            contentStack.Children.Add(lblContext2);

            var mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(330) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            mainGrid.Children.Add(CreateInputPanel());
            mainGrid.Children.Add(CreateCountPanel());

            var horizontalScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = mainGrid
            };
            contentStack.Children.Add(horizontalScroll);

            rootGrid.Children.Add(contentStack);

            Content = rootGrid;
        }

        /// <summary>
        /// Returns a framed, vertically scrolling stack holding the container count label, the part
        /// combo box and twelve text fields in a fixed order. The ScrollView lets the list grow
        /// taller than the screen.
        /// </summary>
        View CreateInputPanel()
        {
            var inputStack = new StackLayout
            {
                BackgroundColor = Color.WhiteSmoke,
                Padding = new Thickness(10, 10, 10, 10)
            };

            // Placeholder text; ReloadList replaces it with the checked count.
            lblContainerCount = new Label
            {
                Padding = new Thickness(5, 5, 5, 5),
                FontAttributes = FontAttributes.Bold,
                Text = "Kontext"
            };
            // The label sits in an unpadded frame only to give it rounded corners.
            inputStack.Children.Add(new Frame
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                CornerRadius = 5,
                Content = lblContainerCount
            });

            // The combo box is editable, and each dropdown item shows the "Name" and "Image"
            // members of the bound items.
            cmbPart = new SfComboBox
            {
                IsEditableMode = true,
                DropDownItemHeight = 40,
                DropDownCornerRadius = 0,
                DisplayMemberPath = "Name",
                ImageMemberPath = "Image"
            };
            // The path is resolved against the BindingContext set in InitializeComponent, which is
            // errorDetailCollection.
            cmbPart.SetBinding(SfComboBox.DataSourceProperty, new Binding("PartCollection"));
            // Completed is raised when text entry in the combo box is completed. Its handler is
            // defined elsewhere in this class.
            cmbPart.Completed += PartCompletedClicked;

            var partLayout = new SfTextInputLayout
            {
                Hint = "Teilenummer",
                ReserveSpaceForAssistiveLabels = false,
                InputView = cmbPart
            };
            Grid.SetRow(partLayout, 2);
            Grid.SetColumn(partLayout, 0);
            Grid.SetColumnSpan(partLayout, 2);
            inputStack.Children.Add(partLayout);

            // Every Entry uses ReturnType.Next, so the keyboard's return key is labelled to move
            // on. The last argument of CreateInputLayout sets whether the field starts visible.
            txtSerialNumber = new Entry { ReturnType = ReturnType.Next };
            SerialNumber = CreateInputLayout("Seriennummer", txtSerialNumber, true);
            inputStack.Children.Add(SerialNumber);

            txtMachine = new Entry { ReturnType = ReturnType.Next };
            // Machine, Tool and AcceptanceBy are created hidden. Their layouts are kept in fields
            // so their IsVisible can be changed later.
            Machine = CreateInputLayout("Maschine", txtMachine, false);
            inputStack.Children.Add(Machine);

            txtTool = new Entry { ReturnType = ReturnType.Next };
            Tool = CreateInputLayout("Werkzeug", txtTool, false);
            inputStack.Children.Add(Tool);

            txtAcceptanceBy = new Entry { ReturnType = ReturnType.Next };
            AcceptanceBy = CreateInputLayout("Abgenommen durch", txtAcceptanceBy, false);
            inputStack.Children.Add(AcceptanceBy);

            txtProductionNumber = new Entry { ReturnType = ReturnType.Next };
            ProductionNumber = CreateInputLayout("Produktionsnummer", txtProductionNumber, true);
            inputStack.Children.Add(ProductionNumber);

            txtDeliveryNumber = new Entry { ReturnType = ReturnType.Next };
            // The delivery number is the only text field here with a TextChanged handler, so each
            // keystroke reaches txtDeliveryNumber_TextChanged.
            txtDeliveryNumber.TextChanged += txtDeliveryNumber_TextChanged;
            DeliveryNumber = CreateInputLayout("Lieferschein-Nr.", txtDeliveryNumber, true);
            inputStack.Children.Add(DeliveryNumber);

            txtVendorNumber = new Entry { ReturnType = ReturnType.Next };
            VendorNumber = CreateInputLayout("Lieferanten-Nr.", txtVendorNumber, true);
            inputStack.Children.Add(VendorNumber);

            txtPackNumber = new Entry { ReturnType = ReturnType.Next };
            PackNumber = CreateInputLayout("Packstücknummer", txtPackNumber, true);
            inputStack.Children.Add(PackNumber);

            txtPacktypeNumber = new Entry { ReturnType = ReturnType.Next };
            PacktypeNumber = CreateInputLayout("Packmittel Kunde", txtPacktypeNumber, true);
            inputStack.Children.Add(PacktypeNumber);

            txtChargeNumber = new Entry { ReturnType = ReturnType.Next };
            ChargeNumber = CreateInputLayout("Chargennummer", txtChargeNumber, true);
            inputStack.Children.Add(ChargeNumber);

            txtEntryNumber = new Entry { ReturnType = ReturnType.Next };
            EntryNumber = CreateInputLayout("Wareneingangsnummer", txtEntryNumber, true);
            inputStack.Children.Add(EntryNumber);

            txtRefNumber = new Entry { ReturnType = ReturnType.Next };
            RefNumber = CreateInputLayout("Referenz-Nummer", txtRefNumber, true);
            inputStack.Children.Add(RefNumber);

            // The right margin of 10 separates this frame from the count panel next to it.
            return new Frame
            {
                CornerRadius = 5,
                BorderColor = Color.Gray,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 10, 0),
                Content = new ScrollView { Content = inputStack }
            };
        }

        /// <summary>
        /// Lays out four fixed 215-wide columns plus a star column that takes any leftover width.
        /// The rows are 150 for the count columns, 80 for the commit button and a star row for the
        /// parts table. Together with the 330-wide input column, the fixed widths come to 330 +
        /// 4×215 = 1190, and the outer horizontal ScrollView lets the user scroll when the view is
        /// narrower.
        /// </summary>
        View CreateCountPanel()
        {
            CGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(215) },
                    new ColumnDefinition { Width = new GridLength(215) },
                    new ColumnDefinition { Width = new GridLength(215) },
                    new ColumnDefinition { Width = new GridLength(215) },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(150) },
                    new RowDefinition { Height = new GridLength(80) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            // These attached properties place CGrid in the star column of mainGrid in
            // InitializeComponent.
            Grid.SetRow(CGrid, 0);
            Grid.SetColumn(CGrid, 1);

            // The controls are created here so the fields keep references to them.
            // CreateCountColumn then styles them and attaches the click handler.
            btnOK = new SfButton();
            sftOKCount = new SfTextInputLayout();
            txtOKCount = new SfNumericTextBox();
            // The first argument picks the CGrid column (0 to 3 here), and the two colours form
            // the button's top-to-bottom gradient.
            CGrid.Children.Add(CreateCountColumn(0, btnOK, "i.O.", Color.FromHex("#33EE33"), Color.FromHex("#00BB00"), ConfirmOK, sftOKCount, txtOKCount));

            btnReworkOK = new SfButton();
            sftReworkOKCount = new SfTextInputLayout();
            txtReworkOKCount = new SfNumericTextBox();
            CGrid.Children.Add(CreateCountColumn(1, btnReworkOK, "nachg. i.O.", Color.FromHex("#FFEE33"), Color.FromHex("#CC9900"), ConfirmReworkOK, sftReworkOKCount, txtReworkOKCount));

            btnReworkNOK = new SfButton();
            sftReworkNOKCount = new SfTextInputLayout();
            txtReworkNOKCount = new SfNumericTextBox();
            CGrid.Children.Add(CreateCountColumn(2, btnReworkNOK, "nachg. (gesperrt)", Color.FromHex("#FFAA00"), Color.FromHex("#FF6600"), ConfirmReworkNOK, sftReworkNOKCount, txtReworkNOKCount));

            btnNOK = new SfButton();
            sftNOKCount = new SfTextInputLayout();
            txtNOKCount = new SfNumericTextBox();
            CGrid.Children.Add(CreateCountColumn(3, btnNOK, "n.i.O. (gesperrt)", Color.FromHex("#FF3333"), Color.FromHex("#CC0000"), ConfirmNOK, sftNOKCount, txtNOKCount));

            // The commit button is 70 high inside the 80-high row 1 and spans the four count
            // columns.
            btnCommit = new SfButton
            {
                CornerRadius = new Thickness(12),
                HeightRequest = 70,
                TextColor = Color.Black,
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Text = "Bestätigen",
                BackgroundGradient = CreateGradient(Color.FromHex("#AAAAFF"), Color.FromHex("#9999EE"))
            };
            btnCommit.Clicked += ConfirmCommit;
            Grid.SetRow(btnCommit, 1);
            Grid.SetColumn(btnCommit, 0);
            Grid.SetColumnSpan(btnCommit, 4);
            CGrid.Children.Add(btnCommit);

            // The frame places itself in row 2, spanning the four count columns, through attached
            // properties set in CreatePartsGridFrame.
            CGrid.Children.Add(CreatePartsGridFrame());

            return CGrid;
        }

        /// <summary>
        /// Columns are declared by hand because AutoGenerateColumns is false. Each MappingName must
        /// match a property path of the row items, including the nested path "Part.partnumber1".
        /// Rows cannot be edited or deleted, one row at a time can be selected, and tapping it
        /// again clears the selection. ColumnSizer.Star shares the width across the visible
        /// columns.
        /// </summary>
        View CreatePartsGridFrame()
        {
            GridParts = new SfDataGrid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutoGenerateColumns = false,
                SelectionUnit = SelectionUnit.Row,
                AllowEditing = false,
                AllowDeleting = false,
                SelectionMode = Syncfusion.SfDataGrid.XForms.SelectionMode.SingleDeselect,
                ColumnSizer = ColumnSizer.Star
            };
            // Both handlers are subscribed, so each long press runs them in this order.
            GridParts.GridLongPressed += OnGridLongPressed;
            GridParts.GridLongPressed += GridParts_GridLongPressed;

            // Rows are sorted newest first by RecordTime. That column stays hidden but still
            // drives the order.
            GridParts.SortColumnDescriptions.Add(new SortColumnDescription
            {
                ColumnName = "RecordTime",
                SortDirection = Syncfusion.Data.ListSortDirection.Descending
            });

            // Setting MinimumWidth and MaximumWidth to the same value fixes the status column at
            // 10 wide, whatever the star sizing does.
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "", MaximumWidth = 10, MinimumWidth = 10, MappingName = "Status" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "GUID", MappingName = "Guid", IsHidden = true, Format = "dd.MM. HH:mm:ss" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "Datum", MappingName = "RecordTime", IsHidden = true, Format = "dd.MM. HH:mm:ss" });
            // Long part numbers and serial numbers are cut at the end instead of wrapping, so row
            // height stays even.
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "Teil", MappingName = "Part.partnumber1", LineBreakMode = LineBreakMode.TailTruncation });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "S/N", MappingName = "SerialNumber", LineBreakMode = LineBreakMode.TailTruncation });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "LS-Nr", MappingName = "DeliveryNumber" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "Charge", MappingName = "ChargeNumber" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "Geprüft", MappingName = "CountChecked" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "i.O.", MappingName = "CountOK" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "n.i.O.", MappingName = "CountNotOK" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "Nachg.", MappingName = "CountReworked" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "Nachg. i.O.", MappingName = "CountReworkedOK" });
            GridParts.Columns.Add(new GridTextColumn { HeaderText = "gesperrt.", MappingName = "CountFailed" });

            Thickness framePadding = new Thickness(0);
            // The padding depends on the platform, and any platform not listed keeps a zero
            // padding.
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                case Device.iOS:
                    framePadding = new Thickness(3, 2, 3, 3);
                    break;
                case Device.UWP:
                    framePadding = new Thickness(1);
                    break;
            }

            var partsFrame = new Frame
            {
                CornerRadius = 5,
                BorderColor = Color.Gray,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = framePadding,
                Content = new StackLayout { Children = { GridParts } }
            };
            Grid.SetRow(partsFrame, 2);
            Grid.SetColumn(partsFrame, 0);
            Grid.SetColumnSpan(partsFrame, 4);

            return partsFrame;
        }

        /// <summary>
        /// Hides the assistive-label space so the fields stack tightly. The hint acts as the
        /// field's label, and isVisible sets its initial visibility.
        /// </summary>
        SfTextInputLayout CreateInputLayout(string hint, Entry entry, bool isVisible)
        {
            return new SfTextInputLayout
            {
                ReserveSpaceForAssistiveLabels = false,
                Hint = hint,
                IsVisible = isVisible,
                InputView = entry
            };
        }

        /// <summary>
        /// Changes the button, layout and box passed in rather than creating new ones. Each call
        /// adds the click handler again, so calling it twice for the same button would run the
        /// handler twice per click.
        /// </summary>
        StackLayout CreateCountColumn(int column, SfButton button, string text, Color startColor, Color endColor,
            EventHandler<EventArgs> clicked, SfTextInputLayout countLayout, SfNumericTextBox countBox)
        {
            button.CornerRadius = new Thickness(12);
            button.Clicked += clicked;
            button.HeightRequest = 80;
            button.FontSize = 24;
            button.FontAttributes = FontAttributes.Bold;
            button.TextColor = Color.Black;
            button.Text = text;
            button.BackgroundGradient = CreateGradient(startColor, endColor);

            countLayout.ShowHint = false;
            countLayout.ReserveSpaceForAssistiveLabels = false;
            countLayout.InputViewPadding = new Thickness(2);
            countLayout.Margin = new Thickness(3, 0, 3, 0);

            countBox.HeightRequest = 50;
            countBox.FontSize = 24;
            // Value is updated only when the box loses focus, so code that reads Value while the
            // box still has focus sees the previous value.
            countBox.ValueChangeMode = ValueChangeMode.OnLostFocus;
            // Zero decimal digits keep the counts as whole numbers.
            countBox.MaximumNumberDecimalDigits = 0;
            countBox.FormatString = "";
            // Selecting all on focus lets a typed number replace the old count instead of being
            // appended to it.
            countBox.SelectAllOnFocus = true;
            countBox.TextAlignment = TextAlignment.Center;
            countLayout.InputView = countBox;

            var columnStack = new StackLayout
            {
                Children = { button, countLayout }
            };
            Grid.SetRow(columnStack, 0);
            Grid.SetColumn(columnStack, column);
            return columnStack;
        }

        /// <summary>
        /// Returns a new brush on each call, so every button gets its own brush. The points are
        /// relative to the control: (0.5, 0) to (0.5, 1) runs straight down the middle, so
        /// startColor at offset 0 sits at the top and endColor at offset 1 at the bottom.
        /// </summary>
        SfLinearGradientBrush CreateGradient(Color startColor, Color endColor)
        {
            var brush = new SfLinearGradientBrush
            {
                StartPoint = new Point(0.5, 0),
                EndPoint = new Point(0.5, 1)
            };
            brush.GradientStops.Add(new SfGradientStop { Color = startColor, Offset = 0 });
            brush.GradientStops.Add(new SfGradientStop { Color = endColor, Offset = 1 });
            return brush;
        }

        #endregion
    }
}
