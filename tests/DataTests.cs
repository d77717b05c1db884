/*
 * Tests the data layer without pages: downloading into DataManager.LocalDatabase, cancelling a
 * download, saving and clearing visits, and distance on the Earth. Before any test runs, a module
 * initializer points XDG_DATA_HOME at a new temporary folder. On Unix, .NET resolves
 * LocalApplicationData from that variable, so the app's database and properties start empty for
 * each run. Parallel test runs are turned off because these tests and AppTests share that folder
 * and the static DataManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;
using Xunit;

using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kulturjakten_Projekt.Tests
{
    static class TestSetup
    {
        // The app keeps its database and properties in the local data folder: a new one per run
        [ModuleInitializer]
        internal static void UseNewDataFolder() =>
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("kulturjakten-tests").FullName);
    }

    /// <summary>
    /// Records each reported fraction in order. OnReport lets a test act in the middle of a
    /// download, such as cancelling it.
    /// </summary>
    class ProgressRecorder : IProgress<ProgressReportModel>
    {
        public readonly List<double> Values = new List<double>();
        public Action OnReport = () => { };

        public void Report(ProgressReportModel value)
        {
            Values.Add(value.percentageComplete);
            OnReport();
        }
    }

    public class DataTests
    {
        [Fact]
        public async Task DownloadFillsTheLocalDatabaseFromTheServer()
        {
            var progress = new ProgressRecorder();
            await DataManager.DownloadAndRepopulate(progress, CancellationToken.None);

            List<AreaModel> areas = await DataManager.LocalDatabase.GetAllAreasAsync();
            List<PlaceModel> places = await DataManager.LocalDatabase.GetAllPlacesAsync();
            Assert.Equal(new[] { "Gamla staden", "Bruksorten" }, areas.Select(a => a.AreaName));
            Assert.Equal(6, places.Count);
            Assert.Equal(3, places.Count(p => p.AreaID == areas[0].ID));
            Assert.All(areas.Select(a => a.Image).Concat(places.Select(p => p.Image)), image => Assert.Equal(0x89, image[0]));
            Assert.All(places, p => Assert.False(p.Visited));
            // Progress must end at 1 and never go down.
            Assert.Equal(1, progress.Values.Last());
            Assert.Equal(progress.Values.OrderBy(v => v), progress.Values);
        }

        [Fact]
        public async Task CancelledDownloadThrowsAndLeavesTheLocalDataAlone()
        {
            // A null progress must be accepted.
            await DataManager.DownloadAndRepopulate(null, CancellationToken.None);
            PlaceModel place = (await DataManager.LocalDatabase.GetAllPlacesAsync())[0];
            place.Visited = true;
            await DataManager.LocalDatabase.SavePlaceAsync(place);

            var cts = new CancellationTokenSource();
            // Cancelling at the first progress report must make the download throw before it
            // replaces anything. All six places and the saved visit must remain.
            var progress = new ProgressRecorder { OnReport = cts.Cancel };
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => DataManager.DownloadAndRepopulate(progress, cts.Token));

            List<PlaceModel> places = await DataManager.LocalDatabase.GetAllPlacesAsync();
            Assert.Equal(6, places.Count);
            Assert.True(places.Single(p => p.ID == place.ID).Visited);
        }

        [Fact]
        public async Task SavedVisitsStayUntilPointsAreCleared()
        {
            // A database file of its own, so the shared app database stays untouched.
            var database = new LocalDatabase(Path.Combine(Directory.CreateTempSubdirectory().FullName, "test.db3"));
            await database.SavePlaceAsync(new PlaceModel { ID = 1, PlaceName = "A", Visited = true });
            await database.SavePlaceAsync(new PlaceModel { ID = 2, PlaceName = "B" });
            // Saving an existing ID again updates that row instead of adding one, so the list
            // holds two places, both visited.
            await database.SavePlaceAsync(new PlaceModel { ID = 2, PlaceName = "B", Visited = true });
            Assert.Equal(new[] { true, true }, (await database.GetAllPlacesAsync()).Select(p => p.Visited));

            await database.ClearPoints();

            Assert.Equal(new[] { false, false }, (await database.GetAllPlacesAsync()).Select(p => p.Visited));
        }

        [Fact]
        public void DistanceIsInMetresAlongTheEarth()
        {
            // One degree of latitude gives 111,195 m, the great-circle value for a sphere of about
            // 6,371 km radius.
            Assert.Equal(111195, MathUtil.CalculateDistance(new Position(60, 17), new Position(61, 17)), 0);
            // Two degrees of longitude at 60° are 111,195 m along the parallel, since cos 60° is
            // 0.5. The great circle is a little shorter, hence 111,191.
            Assert.Equal(111191, MathUtil.CalculateDistance(new Position(60, 16), new Position(60, 18)), 0);
            Assert.Equal(0, MathUtil.CalculateDistance(new Position(60, 17), new Position(60, 17)));
        }
    }
}
