// Stand-in for Syncfusion.Core.XForms (Syncfusion's Xamarin controls are not served here and need a
// paid key). It holds the members the app calls, written from those calls.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        static bool told;

        /// <summary>No key is ever accepted: the licence stays unvalidated, said once, as the trial does.</summary>
        public static void RegisterLicense(string key)
        {
            if (told) return;
            told = true;
            Console.Error.WriteLine("Syncfusion: Lizenzschlüssel nicht bestätigt - die Steuerelemente laufen als Testversion.");
        }
    }
}

namespace Syncfusion.XForms.Graphics
{
    public class SfGradientStop
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class SfLinearGradientBrush
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public ObservableCollection<SfGradientStop> GradientStops { get; } = new ObservableCollection<SfGradientStop>();
    }
}

namespace Syncfusion.XForms.TextInputLayout
{
    /// <summary>A hinted frame around one input view, which it holds inside a Grid.</summary>
    [ContentProperty(nameof(InputView))]
    public class SfTextInputLayout : ContentView
    {
        readonly Grid holder = new Grid();

        public SfTextInputLayout()
        {
            Content = holder;
        }

        public string Hint { get; set; }
        public bool ShowHint { get; set; } = true;
        public bool ReserveSpaceForAssistiveLabels { get; set; } = true;
        public bool EnablePasswordVisibilityToggle { get; set; }
        public Thickness InputViewPadding { get; set; }
        public double OutlineCornerRadius { get; set; }
        public double FocusedStrokeWidth { get; set; }
        public double UnfocusedStrokeWidth { get; set; }

        public View InputView
        {
            get { return holder.Children.Count > 0 ? holder.Children[0] : null; }
            set
            {
                holder.Children.Clear();
                if (value != null) holder.Children.Add(value);
            }
        }
    }
}
