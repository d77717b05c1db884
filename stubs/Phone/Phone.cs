// Stand-in for the phone itself, and the app's start: loads the App as a platform head does, then
// reads commands from standard input (taps, switch, alert answers, GPS position, map pin, back
// button, waiting) and prints the screen as text after each, and again whenever it changes. It holds no app logic.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Kulturjakten_Projekt;
using Kulturjakten_Projekt.CustomRenderer;

namespace PhoneStandIn
{
    public static class Phone
    {
        const string Usage = "commands: tap [N] TEXT, toggle, answer TEXT, gps LAT LON, pin NAME, back, wait SECONDS, quit";

        public static App App { get; private set; }

        static string lastScreen;

        public static void Main()
        {
            Platform.Screen = Console.Out;
            Console.SetOut(Console.Error); // the app's own log, as a phone's log
            Start();
            Platform.Screen.WriteLine(Usage);
            PrintScreen();

            // Commands are read one at a time, each once the screen after the one before is shown
            var commands = new BlockingCollection<string>();
            // Unlike touch input on a phone, the reader thread hands over one line and then waits
            // on this event until the main loop has run it and shown the screen, so piped commands
            // never arrive while the last one is still running.
            var shown = new AutoResetEvent(false);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Add(line);
                    shown.WaitOne();
                }
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            // Meanwhile the app runs on, and the screen is shown again whenever it changes
            while (!Platform.Quitting && !commands.IsCompleted)
            {
                if (commands.TryTake(out string line))
                {
                    if (Console.IsInputRedirected)
                        Platform.Screen.WriteLine($"> {line}");
                    Run(line);
                    if (!Platform.Quitting)
                        PrintScreen();
                    shown.Set();
                }
                else if (!Platform.RunNext(TimeSpan.FromMilliseconds(200)) && Screen() != lastScreen)
                    PrintScreen();
            }
            Platform.RunUntilQuiet();
        }

        // Starts the app as a new process would
        public static App Start()
        {
            Platform.Init();
            Platform.Alerts.Clear();
            Platform.Quitting = false;
            // Clears the GPS fix, so after Start the app gets null locations until a gps command
            // gives one.
            Xamarin.Essentials.Geolocation.DeviceLocation = null;
            App = new App();
            App.SendStart();
            Platform.RunUntilQuiet();
            return App;
        }

        public static Page TopPage =>
            App.NavigationProxy.ModalStack.LastOrDefault() ?? (App.MainPage as NavigationPage)?.CurrentPage ?? App.MainPage;

        public static AlertArguments Alert
        {
            get
            {
                lock (Platform.Alerts)
                    return Platform.Alerts.FirstOrDefault();
            }
        }

        public static void Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "tap": Tap(argument); break;
                    case "toggle": Toggle(); break;
                    case "answer": Answer(argument); break;
                    case "gps": Gps(argument); break;
                    case "pin": Pin(argument); break;
                    case "back": Back(); break;
                    case "wait": Platform.RunFor(TimeSpan.FromSeconds(double.Parse(argument, CultureInfo.InvariantCulture))); break;
                    case "quit": Platform.Quitting = true; break;
                    default: Platform.Screen.WriteLine(Usage); break;
                }
            }
            catch (FormatException)
            {
                Platform.Screen.WriteLine(Usage);
            }
            Platform.RunUntilQuiet();
        }

        // Taps the N-th visible button with the text, or tappable view holding a label with it
        public static void Tap(string text)
        {
            int n = 1;
            string[] words = text.Split(' ', 2);
            if (words.Length == 2 && int.TryParse(words[0], out int number))
            {
                n = number;
                text = words[1];
            }
            if (Alert != null)
            {
                Platform.Screen.WriteLine("an alert is open: answer it");
                return;
            }
            var targets = new List<Action>();
            foreach (Element element in Visible(TopPage))
            {
                // Unlike a touch on a phone, which hits the view under a point, targets are found
                // by exact text, and disabled buttons are skipped.
                if (element is Button button && button.Text == text && button.IsEnabled)
                    targets.Add(button.SendClicked);
                else if (element is View view && Visible(view).OfType<Label>().Any(label => label.Text == text))
                {
                    foreach (TapGestureRecognizer tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        targets.Add(() => tap.SendTapped(view));
                }
            }
            if (targets.Count < n)
                Platform.Screen.WriteLine($"no \"{text}\" to tap");
            else
                targets[n - 1]();
        }

        public static void Toggle()
        {
            Switch toggle = Visible(TopPage).OfType<Switch>().FirstOrDefault();
            if (toggle == null)
                Platform.Screen.WriteLine("no switch");
            else
                toggle.IsToggled = !toggle.IsToggled;
        }

        public static void Answer(string text)
        {
            AlertArguments alert = Alert;
            if (alert == null || (text != alert.Accept && text != alert.Cancel))
            {
                Platform.Screen.WriteLine($"no alert with \"{text}\"");
                return;
            }
            lock (Platform.Alerts)
                Platform.Alerts.Remove(alert);
            alert.SetResult(text == alert.Accept);
        }

        public static void Gps(string position)
        {
            string[] numbers = position.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (numbers.Length != 2)
                throw new FormatException();
            Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(
                double.Parse(numbers[0], CultureInfo.InvariantCulture), double.Parse(numbers[1], CultureInfo.InvariantCulture));
        }

        // Taps the info window of the map pin with that name
        public static void Pin(string name)
        {
            CustomPin pin = Visible(TopPage).OfType<CustomMap>().FirstOrDefault()?.CustomPins.FirstOrDefault(p => p.Label == name);
            if (pin == null)
                Platform.Screen.WriteLine($"no pin \"{name}\"");
            else
                pin.SendInfoWindowClick();
        }

        public static void Back()
        {
            Page modal = App.NavigationProxy.ModalStack.LastOrDefault();
            if (modal == null)
                App.MainPage.SendBackButtonPressed();
            else if (!modal.SendBackButtonPressed())
                modal.Navigation.PopModalAsync();
        }

        // The element and every element under it that is shown
        public static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren)
            {
                foreach (Element shown in Visible(child))
                    yield return shown;
            }
        }

        static void PrintScreen()
        {
            lastScreen = Screen();
            Platform.Screen.Write(lastScreen);
        }

        // The screen as text: the top page's visible texts, and an open alert
        public static string Screen()
        {
            var screen = new StringWriter();
            screen.WriteLine($"=== {TopPage.GetType().Name} ===");
            foreach (Element element in Visible(TopPage))
            {
                switch (element)
                {
                    case Label label when !string.IsNullOrEmpty(label.Text):
                        screen.WriteLine(label.Text);
                        break;
                    case Button button:
                        screen.WriteLine($"[{button.Text}]");
                        break;
                    case Switch toggle:
                        screen.WriteLine(toggle.IsToggled ? "(switch: on)" : "(switch: off)");
                        break;
                    case ProgressBar bar:
                        int filled = (int)Math.Round(bar.Progress * 20);
                        screen.WriteLine($"|{new string('#', filled)}{new string('-', 20 - filled)}| {bar.Progress:P0}");
                        break;
                    case Image image when image.Source != null:
                        screen.WriteLine(image.Source is FileImageSource file ? $"(image {file.File})" : "(image)");
                        break;
                    case CustomMap map:
                        var center = map.VisibleRegion?.Center;
                        screen.WriteLine(string.Create(CultureInfo.InvariantCulture, $"(map {map.MapType}, centre {center?.Latitude:0.0000}, {center?.Longitude:0.0000})"));
                        foreach (CustomPin pin in map.CustomPins)
                            screen.WriteLine($"  pin {pin.Label}{(pin.Visited ? " (visited)" : "")}");
                        foreach (CustomCircle circle in map.CustomCircles ?? new List<CustomCircle>())
                            screen.WriteLine(string.Create(CultureInfo.InvariantCulture, $"  circle at {circle.Position.Latitude:0.0000}, {circle.Position.Longitude:0.0000}, radius {circle.Radius:0} m"));
                        break;
                }
            }
            AlertArguments alert = Alert;
            if (alert != null)
            {
                screen.WriteLine($"--- alert: {alert.Title} ---");
                screen.WriteLine(alert.Message);
                screen.WriteLine(string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
            }
            return screen.ToString();
        }
    }
}
