using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

using Kulturjakten_Projekt.Models;

namespace Kulturjakten_Projekt.Utils
{
    // Gives the pages the local database and keeps it in step with the remote one
    public static class DataManager
    {
        static readonly Lazy<LocalDatabase> localDatabase = new Lazy<LocalDatabase>(() =>
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new LocalDatabase(Path.Combine(folder, "Kulturjakten.db3"));
        });

        public static LocalDatabase LocalDatabase => localDatabase.Value;

        // True when the stored update number is the remote database's
        public static Task<bool> IsDataUpToDate() => Task.Run(() =>
            Application.Current.Properties.ContainsKey("DataUpdateNumber")
            && (int)Application.Current.Properties["DataUpdateNumber"] == RemoteDatabase.GetUpdateNumber());

        public static Task DownloadAndRepopulate(IProgress<ProgressReportModel> progress, CancellationToken cancellationToken) =>
            LocalDatabase.RepopulateDatabase(progress, cancellationToken);
    }
}
