using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Kulturjakten_Projekt.Models;
using Kulturjakten_Projekt.Utils;

namespace Kulturjakten_Projekt
{
	// Handles updating the local database when there is an update avaliable
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DownloadModal : ContentPage
	{
		CancellationTokenSource cts = new CancellationTokenSource();
		
		public DownloadModal(List<PlaceModel> oldPlaces)
		{
			InitializeComponent();

			DownloadData(oldPlaces);
		}
		
		async void DownloadData(List<PlaceModel> oldPlaces)
		{
			var progressIndicator = new Progress<ProgressReportModel>();
			progressIndicator.ProgressChanged += UpdateProgress;
			var visitedPlaces = new List<PlaceModel>();
			var tasks = new List<Task>();

			// Downloads the data from the remote database
			// and repopulates the local one
			try
			{
				await DataManager.DownloadAndRepopulate(progressIndicator, cts.Token);
			}
			catch (Exception e) when (e is OperationCanceledException || e is HttpRequestException)
			{
				DoneDownloading();
				return;
			}

			// Get all places from local database
			var places = await DataManager.LocalDatabase.GetAllPlacesAsync();

			// Add all marked places to a list of marked places
			foreach (var place in oldPlaces)
			{
				if (place.Visited)
				{
					visitedPlaces.Add(place);
				}
			}

			// Go thorugh all the local db place models
			// and change to visisted if they are in the list of marked places
			foreach (var dbPlace in places)
			{
				foreach (var visPlace in visitedPlaces)
				{
					if (dbPlace.ID == visPlace.ID)
					{
						dbPlace.Visited = true;
						tasks.Add(DataManager.LocalDatabase.SavePlaceAsync(dbPlace));
					}
				}
			}

			Task.WaitAll(tasks.ToArray());

			// Update the local datebase number
			Application.Current.Properties["DataUpdateNumber"] = RemoteDatabase.GetUpdateNumber();
			await Application.Current.SavePropertiesAsync();

			Console.WriteLine($" Local update {Application.Current.Properties["DataUpdateNumber"]}");

			// All done downloading, close the modal
			Device.BeginInvokeOnMainThread(() =>
			{
				DoneDownloading();
			});
		}

		// Updates the progress bar of the download
		void UpdateProgress(object sender, ProgressReportModel e)
		{
			progressBar.Progress = e.percentageComplete;
		}

		// Closes the modal once, when the cancel button and the download both end it
		void DoneDownloading()
		{
			if (Navigation.ModalStack.LastOrDefault() == this)
				Navigation.PopModalAsync(true);
		}

		void cancelButton_Clicked(object sender, EventArgs e)
		{
			cts.Cancel();

			DoneDownloading();
		}
	}
}
