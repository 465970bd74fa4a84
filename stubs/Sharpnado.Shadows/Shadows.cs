// Stand-in for Sharpnado.Shadows (not served here): a view that holds its content and the shades it
// would draw; no renderer draws them here.
using System.Collections.Generic;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Shades")]

namespace Sharpnado.Shades
{
    public static class Initializer
    {
        public static void Initialize() { }
    }

    public class Shade
    {
        public double BlurRadius { get; set; }
        public double Opacity { get; set; }
        public Point Offset { get; set; }
        public Color Color { get; set; }
    }

    public class ImmutableShades : List<Shade> { }

    public class Shadows : ContentView
    {
        public IEnumerable<Shade> Shades { get; set; }
        public int CornerRadius { get; set; }
    }
}
