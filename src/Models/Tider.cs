namespace MauiApp1.Models
{
    /// <summary>
    /// One work period from Work/ListWork: the ids of its start and end records, its times, the
    /// sick flag and the row's background colour.
    /// </summary>
    public class Tider
    {
        public int StartId { get; set; }
        public int EndId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public bool Syg { get; set; }
        public string Color { get; set; }
    }
}
