/*
 * A map pin that also carries a place's ID, texts, visited flag, links and image bytes, so the
 * info page can be built from the pin alone.
 */
using Xamarin.Forms.Maps;

namespace Kulturjakten_Projekt.CustomRenderer
{
    // A map pin for a place
    public class CustomPin : Pin
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Visited { get; set; }
        public string URL { get; set; }
        public string ImageURL { get; set; }
        public byte[] Image { get; set; }
    }
}
