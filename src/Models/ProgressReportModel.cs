namespace Kulturjakten_Projekt.Models
{
    // Progress of a download, from 0 to 1
    public class ProgressReportModel
    {
        public double percentageComplete { get; set; }
    }
}
