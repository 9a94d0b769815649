/*
 * Holds one parsed sponsorship reply: its training type, content type, content and sponsor URLs,
 * and display text.
 */
using System;

namespace alroVel.Activity.Sponsorship
{
    public class dravivioSponsorship
    {
        public Training.dravivioTrainingType Type { get; set; }

        public dravivioContentType ContentType { get; set; }

        public String ContentUrl { get; set; }
        public String SponsorUrl { get; set; }

        public String Text { get; set; }
    }
}
