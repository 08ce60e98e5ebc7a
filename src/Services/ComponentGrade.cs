/*
 * Plain data record for one hardware component's rating, carrying French and English label and
 * comment text, the detected hardware, a grade and a numeric score.
 */
using System;

namespace DiagHubv2.Services
{
    public class ComponentGrade
    {
        public string Type { get; set; }
        public string Icon { get; set; }
        public string Label_FR { get; set; }
        public string Label_EN { get; set; }
        public string Detected { get; set; }
        public string Grade { get; set; }
        public int Score { get; set; }                // 0-100
        public string Comment_FR { get; set; }
        public string Comment_EN { get; set; }
    }
}
