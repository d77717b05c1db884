/*
 * Builds the detail page for one area. It keeps only the places whose AreaID matches the area and
 * adds each one to a horizontal row as a framed name with a visited or not-visited label. It also
 * counts visited places against the area's total. That ratio drives the progress bar, the rank
 * frame colour, the current rank text and a hint about the next level. The colour chain,
 * GetLevelName and GetNextLevelName share the thresholds 0.29, 0.59 and 0.99, so the three stay in
 * step.
 */
using Kulturjakten_Projekt.Models;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Kulturjakten_Projekt
{
    /// <summary>
    /// Visar detaljer från poängen.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScoreDetailPage : ContentPage
    {
        public ScoreDetailPage(AreaModel area,List<PlaceModel> places)
        {
            InitializeComponent();
            int placeInAreaAmount = 0;
            int visitedAmount = 0;
            StackLayout stackPlaces = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            
            // Places from other areas are skipped entirely, so they affect neither the counts nor
            // the row.
            foreach (var place in places)
            {
                if (place.AreaID == area.ID)
                {
                    placeInAreaAmount += 1;
                    if (place.Visited)
                        visitedAmount += 1;
                    Frame frame = new Frame
                    {
                        BorderColor = Color.Black
                    };
                    // The negative top margin pulls the text block 20 units upward inside its
                    // frame.
                    StackLayout layoutText =new StackLayout{ VerticalOptions = LayoutOptions.Center, Margin=new Thickness(0, -20, 0, 0) };
                    layoutText.Children.Add(new Label { Text =place.PlaceName});
                    layoutText.Children.Add(new Label { Text = place.Visited ? "Avklarad" : "Ej avklarad", TextColor =  place.Visited? Color.Green:Color.Red});
                    frame.Content = layoutText;
                    stackPlaces.Children.Add(frame);
                    
                }
                

            }
            // The row of frames goes into the scroll view so areas with many places can be
            // scrolled sideways.
            scrollView.Content = stackPlaces;
            

            // If no place belongs to the area, the ratio is set to 0 instead of dividing by zero.
            // The page then shows 0/0 and the beginner rank. For example, 3 visited of 10 gives
            // 0.3.
            double visitProcent = placeInAreaAmount == 0 ? 0 : (double)visitedAmount / placeInAreaAmount;
            areaName.Text=area.AreaName;
            visitAmount.Text = visitedAmount + "/" + placeInAreaAmount;
            visitInText.Text = "Platser i " + area.AreaName;
            progress.Progress = visitProcent;
            // Ratios below 0.29 are green, below 0.59 orange, below 0.99 silver, and anything from
            // 0.99 up is gold.
            if(visitProcent < 0.29f)
            {
                progress.ProgressColor = Color.Green;
                rankFrame.BackgroundColor = Color.Green;
            }
            else
            if (visitProcent < 0.59f)
            {
                progress.ProgressColor = Color.Orange;
                rankFrame.BackgroundColor = Color.Orange;
            }
            else
            if (visitProcent < 0.99f)
            {
                progress.ProgressColor = Color.Silver;
                rankFrame.BackgroundColor = Color.Silver;
            }
            else
            {
                progress.ProgressColor = Color.Gold;
                rankFrame.BackgroundColor = Color.Gold;
            }
            // With zero places in the area, the ratio is 0 and the count formula yields
            // ceiling(0.3 × 0) = 0 places to visit.
            requireText.Text = GetNextLevelName(visitProcent,placeInAreaAmount);
            rankText.Text = GetLevelName(visitProcent);

        }
        /// <summary>
        /// Metoden returnerar nästa mål med hjälp av antalet kulturhörn detta område har.
        /// </summary>
        /// <param name="visitProcent">Besökte kulturhörn i procent.</param>
        /// <param name="placesInArea">Antalet kulturhörn i detta område.</param>
        private string GetNextLevelName(double visitProcent,int placesInArea)
        {
            int visitNeed = 0;
            string placeWord = "";
            string levelName = "";
            if (visitProcent < 0.29f)
            {
                // The count is rounded up so the hint reaches the target share. For example, with
                // 1 of 7 visited the ratio is about 0.143, and (0.3 − 0.143) × 7 ≈ 1.1 rounds up
                // to 2.
                visitNeed =(int) Math.Ceiling((0.3 - visitProcent) * placesInArea);
                levelName = "BRONS";
            }
            else
                if (visitProcent < 0.59f)
            {
                visitNeed = (int)Math.Ceiling((0.6 - visitProcent) * placesInArea);
                levelName = "SILVER";
            }
            else
                if(visitProcent<0.99f)
            {
                // Reaching GULD requires every place in the area, so the target share is 1.
                visitNeed = (int)Math.Ceiling((1 - visitProcent) * placesInArea);
                levelName = "GULD";
            }
            else
            return "Du har besökt alla kulturplatser för denna destination";
            // The plural word is used only when more than one place is needed, so both 1 and 0 use
            // the singular.
            placeWord = visitNeed > 1 ? "platser" : "plats";
            return string.Format("Besök {0} {1} till för {2}-nivå", visitNeed, placeWord, levelName);
        }
        /// <summary>
        /// Metoden returnerar aktuell rankning.
        /// </summary>
        /// <param name="visitProcent">Besökte kulturhörn i procent.</param>
        private string GetLevelName(double visitProcent)
        {
            // The thresholds match the colour chain in the constructor, with names one step behind
            // the colours: a green bar means NYBÖRJARE and an orange bar means BRONS.
            if (visitProcent < 0.29f)
            {
                return "NYBÖRJARE";
            }
            else
               if (visitProcent < 0.59f)
            {
                return "BRONS";
            }
            else
              if (visitProcent < 0.99f)
            {
                return "SILVER";
            }
            else
            return "GULD";
        }
    }
}
