using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

using Kulturjakten_Projekt.CustomRenderer;
using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;
using PhoneStandIn;

namespace Kulturjakten_Projekt.Tests
{
    // The app's jobs, run in the phone stand-in as its start joins App and the pages
    public class AppTests
    {
        static LocalDatabase Database => DataManager.LocalDatabase;

        // Starts the app as a new process would
        static void Restart()
        {
            // The ?. covers the very first start, when no app exists yet; otherwise the old app's
            // stack is popped to its root before Start is called.
            Phone.App?.MainPage.Navigation.PopToRootAsync();
            Phone.Start();
        }

        static void FirstStart()
        {
            // Deleting the stored properties makes the next start a first one: the welcome page
            // shows and no DataUpdateNumber is known.
            File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PropertyStore.forms"));
            Restart();
        }

        // Past the welcome page and the download, on the main menu with nothing visited
        static void Ready()
        {
            FirstStart();
            // Turning the switch on means later Restarts in the same test skip the welcome page
            // and land on the menu.
            Phone.Toggle();
            Phone.Tap("Gå Vidare");
            // The alert is the offer to download data, shown because no update number is stored
            // yet.
            Until(() => Phone.Alert != null);
            Phone.Answer("Ja");
            // Waiting for the stored update number as well as the menu makes sure the download has
            // finished, since a cancelled or failed download stores no number.
            Until(() => Phone.TopPage is MainPage && Application.Current.Properties.ContainsKey("DataUpdateNumber"));
            // Leaves every downloaded place unvisited, whatever earlier tests saved.
            Database.ClearPoints().Wait();
        }

        static void ForgetUpdateNumber()
        {
            // Without a stored number the next start sees a difference from the server's number
            // and offers new data. Waiting for the save puts the removal on disk before a Restart
            // reads it.
            Application.Current.Properties.Remove("DataUpdateNumber");
            Application.Current.SavePropertiesAsync().Wait();
        }

        static void Until(Func<bool> condition)
        {
            // One shared 20-second limit for the whole wait; a condition that never holds fails
            // the test with "timed out" instead of hanging.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                // Between checks the platform gets up to 50 ms to run queued work, which is what
                // lets pages, alerts and downloads move on.
                Platform.RunNext(TimeSpan.FromMilliseconds(50));
            }
        }

        /// <summary>
        /// Taps the text, then waits for a page of type T on top. If a different page type appears
        /// instead, the wait times out.
        /// </summary>
        static T Open<T>(string text) where T : Page
        {
            Phone.Tap(text);
            Until(() => Phone.TopPage is T);
            return (T)Phone.TopPage;
        }

        /// <summary>
        /// Only labels that Phone.Visible reports count, and labels without text are skipped.
        /// </summary>
        static IEnumerable<string> Texts(Element element) =>
            Phone.Visible(element).OfType<Label>().Select(label => label.Text).Where(t => t != null);

        /// <summary>
        /// Single fails if the name is missing or appears twice.
        /// </summary>
        static PlaceModel Place(string name) => Database.GetAllPlacesAsync().Result.Single(p => p.PlaceName == name);

        /// <summary>
        /// Marks the visit straight in the database, without walking there on the map.
        /// </summary>
        static void Visit(string name)
        {
            PlaceModel place = Place(name);
            place.Visited = true;
            Database.SavePlaceAsync(place).Wait();
        }

        static CustomMap MapOf(MapPage page)
        {
            // The CustomMap joins the layout some time after the page is on top, so the lookup has
            // to wait for it.
            Until(() => page.FindByName<RelativeLayout>("layout").Children.OfType<CustomMap>().Any());
            return page.FindByName<RelativeLayout>("layout").Children.OfType<CustomMap>().Single();
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WelcomePageLeadsToTheMenuAndItsSwitchDecidesTheNextStart(bool dontShowAgain)
        {
            FirstStart();
            Assert.IsType<WelcomePage>(Phone.TopPage);
            if (dontShowAgain)
                Phone.Toggle();
            Open<MainPage>("Gå Vidare");
            // Lets the switch's choice be stored before the restart reads it.
            Platform.RunUntilQuiet();

            Restart();

            Assert.IsType(dontShowAgain ? typeof(MainPage) : typeof(WelcomePage), Phone.TopPage);
        }

        [Fact]
        public void NewDataIsDownloadedKeepingVisitsAndAskedForOnlyWhenTheNumbersDiffer()
        {
            Ready();
            Visit("Masugnen");
            ForgetUpdateNumber();
            Restart();
            // The stored number was removed, so this start must ask again. The visit saved above
            // must then survive the new download.
            Until(() => Phone.Alert?.Title == "Ny Data Att Hämta");

            Phone.Answer("Ja");
            Until(() => Phone.TopPage is DownloadModal);
            Until(() => Phone.TopPage is MainPage);

            Assert.Equal(6, Database.GetAllPlacesAsync().Result.Count);
            Assert.True(Place("Masugnen").Visited);
            Assert.Equal(1, Application.Current.Properties["DataUpdateNumber"]);
            Restart();
            Platform.RunUntilQuiet();
            // Stored and server numbers now match, so a start with nothing pending shows no alert.
            Assert.Null(Phone.Alert);
        }

        [Fact]
        public void AnswerNoCancelAndAFailedDownloadLeaveTheDataAlone()
        {
            Ready();
            PlaceModel place = Place("Rådhuset");
            // A changed description shows whether the local data was replaced, since a finished
            // download would bring back the server's text.
            place.Description = "Ändrad";
            Database.SavePlaceAsync(place).Wait();
            ForgetUpdateNumber();

            Restart();
            Until(() => Phone.Alert != null);
            // The first try answers No, the second cancels the running download, and the third
            // downloads from an unreachable server. None of them may touch the data or store a
            // number.
            Phone.Answer("Nej");
            Platform.RunUntilQuiet();
            Assert.IsType<MainPage>(Phone.TopPage);

            Restart();
            Until(() => Phone.Alert != null);
            Phone.Answer("Ja");
            Until(() => Phone.TopPage is DownloadModal);
            Phone.Tap("Avbryt");
            Until(() => Phone.TopPage is MainPage);
            Platform.RunUntilQuiet();

            Assert.Equal("Ändrad", Place("Rådhuset").Description);
            Assert.False(Application.Current.Properties.ContainsKey("DataUpdateNumber"));

            Restart();
            Until(() => Phone.Alert != null);
            string server = RemoteDatabase.ServerAddress;
            // The third try points the download at a port where nothing listens, so it fails.
            RemoteDatabase.ServerAddress = "http://localhost:1/"; // no server there
            try
            {
                Phone.Answer("Ja");
                Until(() => Phone.TopPage is DownloadModal);
                Until(() => Phone.TopPage is MainPage);
                Platform.RunUntilQuiet();
            }
            finally
            {
                // Restored in finally so that later tests reach the real server even if this one
                // fails.
                RemoteDatabase.ServerAddress = server;
            }
            Assert.Equal("Ändrad", Place("Rådhuset").Description);
            Assert.False(Application.Current.Properties.ContainsKey("DataUpdateNumber"));
        }

        [Fact]
        public void MapMarksAPlaceVisitedWithin20MetresAndNotBeyond()
        {
            Ready();
            // Coordinates are given as "latitude longitude"; the map should center on them and
            // show which area they fall in.
            Phone.Gps("60.6745 17.1405");
            var page = Open<MapPage>("Karta");
            CustomMap map = MapOf(page);
            Until(() => map.VisibleRegion.Center == new Xamarin.Forms.Maps.Position(60.6745, 17.1405));
            // Six pins, one per place, and two circles, matching the two areas.
            Assert.Equal(6, map.CustomPins.Count);
            Assert.Equal(2, map.CustomCircles.Count);
            Label area = page.FindByName<Label>("areaText");
            Until(() => area.IsVisible);
            Assert.Equal("Område: Gamla staden", area.Text);

            // The two positions share Gamla kyrkan's longitude and differ by 0.000135° of
            // latitude, about 15 m at 111,195 m per degree. 25 m is outside the 20 m limit, so 4.5
            // seconds of checks must leave it unvisited.
            Phone.Gps("60.675225 17.1410"); // 25 m from Gamla kyrkan
            Platform.RunFor(TimeSpan.FromSeconds(4.5));
            Assert.False(page.FindByName<Frame>("score_popup").IsVisible);
            Assert.False(Place("Gamla kyrkan").Visited);

            Phone.Gps("60.67509 17.1410"); // 10 m from it
            // At 10 m the visit counts: a popup names the place, and both the pin and the database
            // row become visited.
            Until(() => page.FindByName<Frame>("score_popup").IsVisible);
            Assert.Equal("Destination \"Gamla kyrkan\" är avklarad!", page.FindByName<Label>("scorePopupText").Text);
            Until(() => map.CustomPins.Single(p => p.Label == "Gamla kyrkan").Visited && Place("Gamla kyrkan").Visited);
            Phone.Tap("OK");
            Assert.False(page.FindByName<Frame>("score_popup").IsVisible);
            Phone.Tap("Byt karta");
            // After one tap on the map-type button, the map type must be Street.
            Assert.Equal(Xamarin.Forms.Maps.MapType.Street, map.MapType);
            Phone.Back();
            Until(() => Phone.TopPage is MainPage);

            for (int i = 0; i < 100; i++) // the check of the map's position runs beside the page being left
            {
                // Each round waits for the map to be built before leaving, so every round starts
                // the position check that then races the page being left.
                MapOf(Open<MapPage>("Karta"));
                Phone.Back();
                Until(() => Phone.TopPage is MainPage);
            }
        }

        [Fact]
        public void VisitedPinOpensThePlaceAndItsWebPage()
        {
            Ready();
            Visit("Gamla kyrkan");
            Visit("Hamnmagasinet");
            PlaceModel masugnen = Place("Masugnen");
            // Masugnen gets an address with no scheme and is marked visited, so its info page
            // offers a link that should open nothing.
            masugnen.InfoURL = "www.example.org/masugnen";
            masugnen.Visited = true;
            Database.SavePlaceAsync(masugnen).Wait();
            CustomMap map = MapOf(Open<MapPage>("Karta"));

            // Rådhuset is unvisited, so tapping its pin must leave the map on top.
            Phone.Pin("Rådhuset");
            Platform.RunUntilQuiet();
            Assert.IsType<MapPage>(Phone.TopPage);

            Phone.Pin("Hamnmagasinet");
            Until(() => Phone.TopPage is PlaceInfoModal);
            var info = (PlaceInfoModal)Phone.TopPage;
            Until(() => info.FindByName<Label>("PlaceName").Text == "Hamnmagasinet");
            // Hamnmagasinet is visited, but its info page must hide the link button.
            Assert.False(info.FindByName<Button>("InfoButton").IsVisible);
            Phone.Tap("Stäng");
            Until(() => Phone.TopPage is MapPage);

            Phone.Pin("Gamla kyrkan");
            Until(() => Phone.TopPage is PlaceInfoModal modal && modal.FindByName<Label>("PlaceDescription").Text == "Stenkyrka från medeltiden.");
            var screen = new StringWriter();
            Platform.Screen = screen;
            Phone.Tap("Mer Infomation");
            Until(() => screen.ToString() != "");
            Assert.Equal("open https://example.org/gamla-kyrkan", screen.ToString().Trim());
            Phone.Tap("Stäng");
            Until(() => Phone.TopPage is MapPage);

            Phone.Pin("Masugnen"); // an address without its scheme opens nothing
            Until(() => Phone.TopPage is PlaceInfoModal modal && modal.FindByName<Label>("PlaceName").Text == "Masugnen");
            screen = new StringWriter();
            Platform.Screen = screen;
            Phone.Tap("Mer Infomation");
            Platform.RunUntilQuiet();
            // Nothing at all must be written for an address without a scheme.
            Assert.Equal("", screen.ToString());
            Phone.Tap("Stäng");
            Until(() => Phone.TopPage is MapPage);
            Phone.Back();
        }

        [Fact]
        public void AreaOpensTheMapOnItself()
        {
            Ready();
            var areas = Open<AreasPage>("Områden");
            Until(() => Texts(areas).Contains("Bruksorten"));
            Assert.Contains("Gamla staden", Texts(areas));

            CustomMap map = MapOf(Open<MapPage>("2 Visa på kartan"));

            // Opened from an area, the map centers on that area's own position instead of on the
            // user's.
            Until(() => map.VisibleRegion.Center == new Xamarin.Forms.Maps.Position(60.6170, 16.7760));
            Phone.Back();
        }

        [Fact]
        public void ScoreShowsVisitsPerAreaAndTheirLevel()
        {
            Ready();
            Visit("Gamla kyrkan");
            // A third area is inserted straight into the app's SQLite file, with no places, to
            // check how empty areas are shown.
            using (var connection = new SQLite.SQLiteConnection(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Kulturjakten.db3")))
                connection.Insert(new AreaModel { ID = 3, AreaName = "Nya staden" }); // no places yet
            var score = Open<ScorePage>("Poäng");
            // Gamla staden has one of its three places visited, and the other area none of its
            // three.
            Until(() => Texts(score).Contains("0/3 platser besökta"));
            Assert.Contains("1/3 platser besökta", Texts(score));

            var detail = Open<ScoreDetailPage>("Detaljer");

            Assert.Equal("1/3", detail.FindByName<Label>("visitAmount").Text);
            Assert.Equal(new[] { "Avklarad", "Ej avklarad", "Ej avklarad" }, Texts(detail).Where(t => t.EndsWith("vklarad")));
            // One visit of three gives BRONS, and one more visit reaches SILVER.
            Assert.Equal("Besök 1 plats till för SILVER-nivå", detail.FindByName<Label>("requireText").Text);
            Assert.Equal("BRONS", detail.FindByName<Label>("rankText").Text);

            Phone.Back();
            Until(() => Phone.TopPage is ScorePage);
            // The empty area reads 0/0, and its progress bar shows zero in green.
            Assert.Contains("0/0 platser besökta", Texts(score));
            ProgressBar bar = Phone.Visible(score).OfType<ProgressBar>().Last();
            Assert.Equal((0.0, Color.Green), (bar.Progress, bar.ProgressColor));

            detail = Open<ScoreDetailPage>("3 Detaljer");

            // With no places the detail page shows zero progress and the lowest level.
            Assert.Equal(0, detail.FindByName<ProgressBar>("progress").Progress);
            Assert.Equal("NYBÖRJARE", detail.FindByName<Label>("rankText").Text);
        }

        [Theory]
        [InlineData(2, "NYBÖRJARE", "Besök 1 plats till för BRONS-nivå")]
        [InlineData(3, "BRONS", "Besök 3 platser till för SILVER-nivå")]
        [InlineData(6, "SILVER", "Besök 4 platser till för GULD-nivå")]
        [InlineData(10, "GULD", "Du har besökt alla kulturplatser för denna destination")]
        public void LevelsChangeAtTheirBounds(int visited, string level, string next)
        {
            // The page is built directly, without the app or database, so only the platform needs
            // setting up.
            Platform.Init();
            // Ten places in one area with the first `visited` of them visited. The cases sit on
            // each level's lowest count (2 stays below BRONS, then 3, 6 and 10), and the message
            // counts the visits still needed for the next level.
            var places = Enumerable.Range(1, 10).Select(i => new PlaceModel { ID = i, AreaID = 1, PlaceName = $"P{i}", Visited = i <= visited }).ToList();

            var detail = new ScoreDetailPage(new AreaModel { ID = 1, AreaName = "A" }, places);

            Assert.Equal(level, detail.FindByName<Label>("rankText").Text);
            Assert.Equal(next, detail.FindByName<Label>("requireText").Text);
        }

        [Fact]
        public void SettingsShowTheVersionUpdateAndClearPoints()
        {
            Ready();
            Visit("Gamla kyrkan");
            var settings = Open<SettingsPage>("Inställningar");
            // The version label must be exactly three dot-separated numbers after "Version ".
            Assert.Matches(@"^Version \d+\.\d+\.\d+$", settings.FindByName<Label>("versionText").Text);

            Phone.Tap("Rensa Poäng");
            Until(() => Phone.Alert != null);
            // Answering No must close the alert and keep the visit.
            Phone.Answer("Nej");
            Platform.RunUntilQuiet();
            Assert.Null(Phone.Alert);
            Assert.True(Place("Gamla kyrkan").Visited);

            Phone.Tap("Rensa Poäng");
            Until(() => Phone.Alert != null);
            Phone.Answer("Ja");
            // Yes clears every visit and confirms it with its own alert, which "Okej" dismisses.
            Until(() => Phone.Alert?.Title == "Poängen är rensade");
            Assert.All(Database.GetAllPlacesAsync().Result, p => Assert.False(p.Visited));
            Phone.Answer("Okej");

            // The update button opens the download page, which returns to the settings when it is
            // done.
            Open<DownloadModal>("Uppdatera");
            Until(() => Phone.TopPage is SettingsPage);
        }

        [Fact]
        public void HelpShowsTheGuideAndLevels()
        {
            Ready();
            var help = Open<HelpPage>("Hjälp");
            Assert.True(help.FindByName<StackLayout>("guide_view").IsVisible);
            Assert.Contains("Här nedan kan du läsa mer om hur du spelar kulturjakten", Texts(help));
            Assert.Contains("GULD", Texts(help));
        }
    }
}
