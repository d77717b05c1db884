using SQLite;

namespace Kulturjakten_Projekt.Models
{
    // An area ("destination") holding places, stored in the local database
    public class AreaModel
    {
        [PrimaryKey]
        public int ID { get; set; }
        public string AreaName { get; set; }
        public string AreaDescription { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Radius { get; set; }
        public byte[] Image { get; set; }
        public string ImageURL { get; set; }
    }
}
