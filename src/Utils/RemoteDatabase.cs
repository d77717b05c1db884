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

        public static int GetUpdateNumber()
        {
            string json = Task.Run(() => client.GetStringAsync(new Uri(new Uri(ServerAddress), "info"))).Result;
            return JObject.Parse(json).Value<int>("updateNumber");
        }

        public static Task<List<AreaModel>> GetAreasAsync(CancellationToken cancellationToken) =>
            GetAsync<List<AreaModel>>("areas", cancellationToken);

        public static Task<List<PlaceModel>> GetPlacesAsync(CancellationToken cancellationToken) =>
            GetAsync<List<PlaceModel>>("places", cancellationToken);

        public static async Task<byte[]> GetImageAsync(string url, CancellationToken cancellationToken)
        {
            var response = await client.GetAsync(new Uri(new Uri(ServerAddress), url), cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        static async Task<T> GetAsync<T>(string path, CancellationToken cancellationToken)
        {
            var response = await client.GetAsync(new Uri(new Uri(ServerAddress), path), cancellationToken);
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
        }
    }
}
