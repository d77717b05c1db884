/*
 * A place row in the local SQLite table, keyed by ID, with its image bytes kept in the row;
 * RemoteDatabase also parses the server's place JSON into this class.
 */
using SQLite;

namespace Kulturjakten_Projekt.Models
{
    // A place ("kulturplats") in an area, stored in the local database
    public class PlaceModel
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int AreaID { get; set; }
        public string PlaceName { get; set; }
        public string Description { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool Visited { get; set; }
        public string InfoURL { get; set; }
        public string ImageUrl { get; set; }
        public byte[] Image { get; set; }
    }
}
