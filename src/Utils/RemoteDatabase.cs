/*
 * Fetches JSON lists and image bytes over HTTP through one shared HttpClient, every request going
 * through GetContentAsync, which throws HttpRequestException when the status is not a success.
 * GetUpdateNumber blocks its caller until the info request ends, running it on the thread pool so
 * its awaits do not need the caller's thread; a failure reaches the caller wrapped in
 * AggregateException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Kulturjakten_Projekt.Models;

namespace Kulturjakten_Projekt.Utils
{
    // Reads areas, places and their images from the data server
    public static class RemoteDatabase
    {
        public static string ServerAddress = "http://localhost:3000/";

        static readonly HttpClient client = new HttpClient();

        public static int GetUpdateNumber() =>
            Task.Run(() => GetAsync<JObject>("info", CancellationToken.None)).Result.Value<int>("updateNumber");

        public static Task<List<AreaModel>> GetAreasAsync(CancellationToken cancellationToken) =>
            GetAsync<List<AreaModel>>("areas", cancellationToken);

        public static Task<List<PlaceModel>> GetPlacesAsync(CancellationToken cancellationToken) =>
            GetAsync<List<PlaceModel>>("places", cancellationToken);

        public static async Task<byte[]> GetImageAsync(string url, CancellationToken cancellationToken) =>
            await (await GetContentAsync(url, cancellationToken)).ReadAsByteArrayAsync();

        static async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken) =>
            JsonConvert.DeserializeObject<T>(await (await GetContentAsync(path, cancellationToken)).ReadAsStringAsync());

        static async Task<HttpContent> GetContentAsync(string path, CancellationToken cancellationToken)
        {
            // A relative path is appended after the base address's last slash, so that trailing
            // slash matters; an absolute image URL is used as it is.
            var response = await client.GetAsync(new Uri(new Uri(ServerAddress), path), cancellationToken);
            response.EnsureSuccessStatusCode();
            return response.Content;
        }
    }
}
