namespace CoreMore
{
    /// <summary>
    /// Географическая точка
    /// </summary>
    public class Geo
    {
        public double Latitude { set; get; }

        public double Longitude { set; get; }
    }
}
