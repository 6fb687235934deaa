using System;

namespace MobileHR.Data
{
    /// <summary>
    /// A notice from the content host, shown between StartDate and EndDate.
    /// </summary>
    public class StaticMessageEntry
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime? EventDate { get; set; }
        public string URL { get; set; }
        public string Image { get; set; }
        public string Emoji { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
