// The host: what Android does for the app, and no more. It creates `new App()`, shows its pages as
// text, sends Appearing and Disappearing as pages come and go, shows alerts and waits for the answer,
// and turns typed commands into a person's input.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppHost
{
    public sealed class Host : IDisposable, IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        readonly TextWriter output;
        readonly MainLoop loop;
        readonly List<AlertArguments> alerts = new List<AlertArguments>();
        readonly List<IDisposable> subscriptions = new List<IDisposable>();
        Page shown;
        int httpRequests;

        public Host(TextWriter output, string lookupUrl = null)
        {
            this.output = output;
            subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));
            loop = new MainLoop(PrintUnhandled);
            loop.Invoke(() =>
            {
                Device.PlatformServices = new PlatformServices(loop);
                Device.Info = new TabletInfo();
                // The idiom is always Tablet here, whatever the screen; on Android, Xamarin.Forms
                // picks Phone or Tablet from the device's screen size.
                Device.SetIdiom(TargetIdiom.Tablet);
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertyStore(lookupUrl));
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
                {
                    // No dialog appears: the alert is recorded and printed, and the page's
                    // awaiting task stays open until a yes or no command calls SetResult, as a
                    // dialog on a device waits for a tap.
                    alerts.Add(args);
                    Print($"[Meldung] {args.Title}: {args.Message?.Replace(Environment.NewLine, " ")}  [{string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null))}]");
                });
                App = new PELRAZO.App();
                App.SendStart();
                loop.AfterWork = ShowVisiblePage;
                ShowVisiblePage();
            });
            Settle(60);
        }

        public Application App { get; private set; }

        /// <summary>The page on top: the newest modal page, else the navigation page's current page.</summary>
        public Page CurrentPage => loop.Invoke(() => VisiblePage());

        public IReadOnlyList<AlertArguments> OpenAlerts => loop.Invoke(() => alerts.ToList());

        Page VisiblePage()
        {
            var modal = App.MainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null) return modal;
            return App.MainPage is NavigationPage nav ? nav.CurrentPage : App.MainPage;
        }

        void ShowVisiblePage()
        {
            var page = VisiblePage();
            if (page == shown) return;
            var old = shown;
            shown = page;
            old?.SendDisappearing();
            if (page == null) return;
            // No renderer exists here to set IsPlatformEnabled, which Xamarin.Forms sets itself
            // when it attaches a page to a native view.
            page.IsPlatformEnabled = true;
            Print("[Seite] " + page.Title);
            page.SendAppearing();
        }

        void Print(string line)
        {
            lock (output) output.WriteLine(line);
        }

        /// <summary>An exception out of the app's own code, on the main loop or during a command.</summary>
        void PrintUnhandled(Exception ex) => Print("Unbehandelte Ausnahme: " + ex);

        /// <summary>Waits until the app has nothing left to do: no queued work, no open handler (one
        /// waiting for an alert counts as done), no request on its way; at most the given seconds.</summary>
        void Settle(double seconds)
        {
            var limit = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (limit.Elapsed.TotalSeconds < seconds)
            {
                bool busy = !loop.Idle || Volatile.Read(ref httpRequests) > 0 || (loop.OpenOperations > 0 && alerts.Count == 0);
                if (busy) quiet.Restart();
                else if (quiet.ElapsedMilliseconds >= 250) return;
                Thread.Sleep(20);
            }
        }

        /// <summary>Runs one command line as a person's input, then waits until the app is quiet.</summary>
        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0) return;
            string[] parts = line.Split(' ', VerbOf(line) == "tap" || VerbOf(line) == "done" ? 2 : 3);
            string verb = parts[0];
            string name = parts.Length > 1 ? parts[1] : "";
            string rest = parts.Length > 2 ? parts[2] : (verb == "type" ? "" : null);
            try
            {
                if (verb == "wait")
                {
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(name, CultureInfo.InvariantCulture)));
                }
                else if (verb == "show")
                {
                    Print(Show());
                    return;
                }
                else
                {
                    string said = loop.Invoke(() => Execute(verb, name, rest));
                    if (said != null) Print(said);
                }
            }
            catch (Exception ex) when (FromApp(ex))
            {
                PrintUnhandled(ex);
            }
            catch (Exception ex)
            {
                Print("Fehler: " + ex.Message);
            }
            Settle(60);
        }

        static string VerbOf(string line) => line.Split(' ')[0];

        /// <summary>Thrown in the app's own code (its handlers), not a command the host refuses.</summary>
        bool FromApp(Exception ex) => new StackTrace(ex).GetFrames().Any(f => f.GetMethod()?.DeclaringType?.Assembly == App.GetType().Assembly);

        string Execute(string verb, string name, string rest)
        {
            if (alerts.Count > 0 && verb != "yes" && verb != "no") return "Erst die offene Meldung beantworten (yes / no).";
            switch (verb)
            {
                case "yes":
                case "no":
                    if (alerts.Count == 0) return "Keine Meldung offen.";
                    var alert = alerts[alerts.Count - 1];
                    alerts.RemoveAt(alerts.Count - 1);
                    alert.SetResult(verb == "yes" && alert.Accept != null);
                    return null;
                case "back":
                    var modal = App.MainPage.Navigation.ModalStack.LastOrDefault();
                    if (modal != null)
                    {
                        if (!modal.SendBackButtonPressed()) App.MainPage.Navigation.PopModalAsync();
                    }
                    else if (!App.MainPage.SendBackButtonPressed())
                    {
                        // On Android an unhandled back press falls through to the activity, which
                        // closes the app; here only this message is printed and the page stays.
                        return "(Die App würde jetzt geschlossen.)";
                    }
                    return null;
            }

            object target = Find(name);
            switch (verb)
            {
                case "type": Type(target, rest); return null;
                case "tap": Tap(target); return null;
                case "done":
                    if (target is Entry entry) ((IEntryController)entry).SendCompleted();
                    else ((SfComboBox)target).SendCompleted();
                    return null;
                case "pick":
                    foreach (var n in rest.Split(',')) ((SfComboBox)target).Pick(int.Parse(n));
                    return null;
                case "row":
                    if (target is SfDataGrid grid) grid.TapRow(int.Parse(rest));
                    else if (target is ListView list) list.SelectedItem = list.TemplatedItems[int.Parse(rest)].BindingContext;
                    return null;
                case "hold":
                    ((SfDataGrid)target).LongPressRow(int.Parse(rest));
                    return null;
            }
            return "Unbekannter Befehl: " + verb;
        }

        static void Type(object target, string text)
        {
            if (target is VisualElement element && !element.IsEnabled) throw new InvalidOperationException("Das Feld ist gesperrt.");
            switch (target)
            {
                case Entry entry: entry.Text = text; break;
                case SfComboBox combo: combo.Text = text; break;
                case SfNumericTextBox box: box.Value = text.Length == 0 ? null : (object)double.Parse(text, CultureInfo.InvariantCulture); break;
                case DatePicker picker: picker.Date = DateTime.ParseExact(text, new[] { "dd.MM.yyyy", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None); break;
                default: throw new InvalidOperationException("In dieses Element kann man nicht schreiben.");
            }
        }

        static void Tap(object target)
        {
            switch (target)
            {
                // An SfButton is clicked even when IsEnabled is false, unlike the Button case
                // below; on a device a disabled control gets no tap.
                case SfButton sfButton: sfButton.SendClicked(); break;
                case Button button: if (button.IsEnabled) ((IButtonController)button).SendClicked(); break;
                case SfCheckBox checkBox: checkBox.IsChecked = !checkBox.IsChecked.GetValueOrDefault(); break;
                case ToolbarItem item: ((IMenuItemController)item).Activate(); break;
                default: throw new InvalidOperationException("Dieses Element kann man nicht antippen.");
            }
        }

        /// <summary>A field or x:Name of the page, a button's, check box's or toolbar item's text, or the
        /// hint of an input layout; LIST/N/NAME looks inside row N of a list or grid.</summary>
        object Find(string name)
        {
            var page = VisiblePage();
            string[] path = name.Split('/');
            IEnumerable<Element> scope = Visible(((ContentPage)page).Content);
            if (path.Length == 3)
            {
                var holder = Find(path[0]);
                int row = int.Parse(path[1]);
                var roots = holder is SfDataGrid grid ? grid.CellViews(grid.Rows[row]).Cast<Element>().ToList() : new List<Element> { ((ListView)holder).TemplatedItems[row] };
                scope = roots.SelectMany(r => Visible(r is ViewCell cell ? cell.View : r)).ToList();
                name = path[2];
                var byXName = roots.Concat(scope).Select(e => NameScope.GetNameScope(e)?.FindByName(name)).FirstOrDefault(e => e != null);
                if (byXName != null) return byXName;
            }
            else
            {
                var names = FieldNames(page);
                var byField = scope.FirstOrDefault(e => names.TryGetValue(e, out var n) && n == name);
                if (byField != null) return byField;
            }
            var byText = scope.FirstOrDefault(e => TextOf(e) == name)
                ?? scope.FirstOrDefault(e => TextOf(e)?.StartsWith(name, StringComparison.Ordinal) == true);
            if (byText != null) return byText;
            var tool = page.ToolbarItems.FirstOrDefault(t => t.Text == name);
            if (tool != null) return tool;
            var byHint = scope.OfType<SfTextInputLayout>().FirstOrDefault(l => l.Hint == name);
            if (byHint?.InputView != null) return byHint.InputView;
            throw new InvalidOperationException($"\"{name}\" ist auf dieser Seite nicht zu sehen.");
        }

        static string TextOf(Element e)
        {
            switch (e)
            {
                case SfButton b: return b.Text?.Trim();
                case Button b: return b.Text?.Trim();
                case SfCheckBox c: return c.Text;
                default: return null;
            }
        }

        /// <summary>The page's fields that hold its views (x:Name fields and fields set in code).</summary>
        static Dictionary<Element, string> FieldNames(Page page)
        {
            var names = new Dictionary<Element, string>();
            for (var type = page.GetType(); type != null && type != typeof(ContentPage); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (field.GetValue(page) is Element element && !names.ContainsKey(element)) names[element] = field.Name;
            return names;
        }

        /// <summary>The element and its visible descendants, in the order they are drawn.</summary>
        static IEnumerable<Element> Visible(Element element)
        {
            if (element == null || (element is VisualElement v && !v.IsVisible)) yield break;
            yield return element;
            IEnumerable<Element> children = element switch
            {
                SfDataGrid _ => Enumerable.Empty<Element>(),
                ListView _ => Enumerable.Empty<Element>(),
                Layout layout => layout.Children.OfType<Element>(),
                _ => Enumerable.Empty<Element>()
            };
            if (element is ContentView cv) children = new[] { cv.Content };
            if (element is ScrollView sv) children = new[] { sv.Content };
            foreach (var child in children)
                foreach (var e in Visible(child)) yield return e;
        }

        /// <summary>The current page as text, as a person sees it.</summary>
        public string Show() => loop.Invoke(() =>
        {
            var page = VisiblePage();
            var names = FieldNames(page);
            var text = new StringBuilder();
            text.AppendLine($"== {page.Title} ==");
            if (page.ToolbarItems.Count > 0) text.AppendLine("Menü: " + string.Join(" ", page.ToolbarItems.Select(t => $"[{t.Text}]")));
            foreach (var e in Visible(((ContentPage)page).Content))
            {
                string line = Describe(e, names.TryGetValue(e, out var n) ? n : null);
                if (line != null) text.AppendLine(line);
            }
            foreach (var alert in alerts) text.AppendLine($"[Meldung offen] {alert.Title}: {alert.Message}");
            return text.ToString().TrimEnd();
        });

        static string Hex(Color c) => $"#{(int)(c.R * 255):X2}{(int)(c.G * 255):X2}{(int)(c.B * 255):X2}";
        static string Colour(Color c) => c == Color.Default || c.A == 0 ? "" : $" ({Hex(c)})";

        static string Describe(Element e, string name)
        {
            string label = name == null ? "" : " " + name;
            string hint = (e.Parent as Grid)?.Parent is SfTextInputLayout layout && layout.Hint != null ? $" \"{layout.Hint}\"" : "";
            string locked = e is VisualElement ve && !ve.IsEnabled ? " (gesperrt)" : "";
            switch (e)
            {
                case Label l when !string.IsNullOrEmpty(l.Text): return $"Text{label}: {l.Text}{Colour(l.BackgroundColor)}";
                case Entry en: return $"Feld{label}{hint}{locked}: {(en.IsPassword ? new string('*', (en.Text ?? "").Length) : en.Text)}";
                case DatePicker d: return $"Datum{label}{hint}: {d.Date:dd.MM.yyyy}";
                case SfNumericTextBox nb: return $"Zahl{label}{hint}{locked}: {Convert.ToString(nb.Value, CultureInfo.InvariantCulture)}";
                case SfButton b: return $"Knopf{label}{locked}: [{b.Text?.Trim()}]";
                case Button b: return $"Knopf{label}{locked}: [{b.Text?.Trim()}]";
                case SfCheckBox c: return $"Kästchen{label}: [{(c.IsChecked == true ? "x" : " ")}] {c.Text}";
                case ActivityIndicator a when a.IsRunning: return "(Bitte warten …)";
                case SfComboBox cb: return DescribeCombo(cb, label, hint, locked);
                case SfDataGrid g: return DescribeGrid(g, label);
                case ListView lv: return DescribeList(lv, label);
                default: return null;
            }
        }

        static string DescribeCombo(SfComboBox cb, string label, string hint, string locked)
        {
            var items = cb.Items;
            var text = new StringBuilder($"Auswahl{label}{hint}{locked}: {cb.Text}");
            if (cb.MultiSelectMode == MultiSelectMode.Token)
                text.Append("  gewählt: " + string.Join(" | ", ((IEnumerable<object>)cb.SelectedItem ?? new object[0]).Select(cb.DisplayText)));
            if (items.Count > 0)
                text.Append("  Einträge: " + string.Join(" | ", items.Select((item, i) => $"{i} {cb.DisplayText(item)}")));
            return text.ToString();
        }

        static string DescribeGrid(SfDataGrid g, string label)
        {
            var columns = g.Columns.Where(c => !c.IsHidden).ToList();
            var text = new StringBuilder($"Tabelle{label}: " + string.Join(" | ", columns.Select(c => c.HeaderText?.Trim())));
            var rows = g.Rows;
            for (int r = 0; r < rows.Count; r++)
            {
                var views = g.CellViews(rows[r]);
                int template = 0;
                var cells = new List<string>();
                foreach (var c in columns)
                {
                    if (c is GridTemplateColumn t && t.CellTemplate != null)
                    {
                        cells.Add(string.Join(" ", Visible(views[template++]).Select(v => Describe(v, null)).Where(s => s != null).Select(s => s.Substring(s.IndexOf(':') + 2))));
                        continue;
                    }
                    var style = g.CellStyleOf(rows[r], r, g.Columns.IndexOf(c));
                    string value = g.CellText(rows[r], c);
                    cells.Add(style.BackgroundColor != Color.Default && style.ForegroundColor == style.BackgroundColor ? $"({Hex(style.BackgroundColor)})" : value);
                }
                bool selected = g.SelectedItems.Contains(rows[r]);
                text.Append($"{Environment.NewLine}  {(selected ? "*" : " ")}{r}: {string.Join(" | ", cells)}");
            }
            foreach (var summary in g.SummaryTexts) text.Append($"{Environment.NewLine}   Summe: {summary}");
            return text.ToString();
        }

        static string DescribeList(ListView lv, string label)
        {
            var text = new StringBuilder($"Liste{label}:");
            var items = lv.TemplatedItems;
            for (int r = 0; r < items.Count; r++)
            {
                var view = ((ViewCell)items[r]).View;
                text.Append($"{Environment.NewLine}  {r}: " + string.Join(" | ", Visible(view).Select(v => Describe(v, null)).Where(s => s != null)));
            }
            return text.ToString();
        }

        /// <summary>Quit: the page leaves the screen and the app goes to sleep (saving its properties),
        /// as when the device closes it.</summary>
        public void Dispose()
        {
            loop.Invoke(() =>
            {
                shown?.SendDisappearing();
                shown = null;
                loop.AfterWork = null;
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                return App.SendSleepAsync();
            }).GetAwaiter().GetResult();
            loop.Stop();
            foreach (var s in subscriptions) s.Dispose();
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") subscriptions.Add(listener.Subscribe(this));
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpRequests);
            if (value.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref httpRequests);
        }

        void IObserver<DiagnosticListener>.OnCompleted() { }
        void IObserver<DiagnosticListener>.OnError(Exception error) { }
        void IObserver<KeyValuePair<string, object>>.OnCompleted() { }
        void IObserver<KeyValuePair<string, object>>.OnError(Exception error) { }
    }
}
