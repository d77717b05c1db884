/*
 * Holds the areas and places in a SQLite file and refills them from the server. The constructor
 * waits until both tables exist, so any query made after it finds them. RepopulateDatabase fetches
 * the two lists, then each image one after another while reporting progress, and only then swaps
 * the rows inside one transaction. An error or cancellation during the download leaves the old
 * rows, and a failed insert rolls the deletes back with it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SQLite;

using Kulturjakten_Projekt.Models;

namespace Kulturjakten_Projekt.Utils
{
    // The app's own copy of the areas and places, kept in SQLite
    public class LocalDatabase
    {
        readonly SQLiteAsyncConnection database;

        public LocalDatabase(string dbPath)
        {
            database = new SQLiteAsyncConnection(dbPath);
            database.CreateTableAsync<AreaModel>().Wait();
            database.CreateTableAsync<PlaceModel>().Wait();
        }

        public Task<List<PlaceModel>> GetAllPlacesAsync() => database.Table<PlaceModel>().ToListAsync();

        public Task<List<AreaModel>> GetAllAreasAsync() => database.Table<AreaModel>().ToListAsync();

        /// <summary>
        /// Replaces the row with the same ID, or adds one when there is none.
        /// </summary>
        public Task<int> SavePlaceAsync(PlaceModel place) => database.InsertOrReplaceAsync(place);

        // Marks every place as not visited
        public Task<int> ClearPoints() => database.ExecuteAsync("UPDATE PlaceModel SET Visited = 0");

        // Downloads all areas and places with their images from the remote database
        // and replaces the local ones with them
        public async Task RepopulateDatabase(IProgress<ProgressReportModel> progress = null, CancellationToken cancellationToken = default)
        {
            List<AreaModel> areas = await RemoteDatabase.GetAreasAsync(cancellationToken);
            List<PlaceModel> places = await RemoteDatabase.GetPlacesAsync(cancellationToken);

            // Each image is one step: with 2 areas and 8 places each download adds 0.1, reported
            // as 0.1 up to 1.0; with no rows nothing is reported.
            int total = areas.Count + places.Count;
            int done = 0;
            foreach (AreaModel area in areas)
            {
                area.Image = await RemoteDatabase.GetImageAsync(area.ImageURL, cancellationToken);
                progress?.Report(new ProgressReportModel { percentageComplete = (double)++done / total });
            }
            foreach (PlaceModel place in places)
            {
                place.Image = await RemoteDatabase.GetImageAsync(place.ImageUrl, cancellationToken);
                progress?.Report(new ProgressReportModel { percentageComplete = (double)++done / total });
            }
            // Checked once more before the swap, so a cancellation that arrives after the last
            // request has ended still keeps the old rows.
            cancellationToken.ThrowIfCancellationRequested();

            await database.RunInTransactionAsync(connection =>
            {
                connection.DeleteAll<AreaModel>();
                connection.DeleteAll<PlaceModel>();
                connection.InsertAll(areas);
                connection.InsertAll(places);
            });
        }
    }
}
