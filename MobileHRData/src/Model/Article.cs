/*
 * Holds a news article whose publish date is kept as text and parsed each time it is read.
 */
using System;
namespace MobileHR.Data.Model
{
    public class Article
    {
        public string ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Link { get; set; }
        public string ImageSource { get; set; }
        public string PublishedDateString { get; set; }
        public DateTime PublishedDate
        {
            get
            {
                // Parses with the current culture; null or unparseable text throws.
                return DateTime.Parse(PublishedDateString);
            }
        }
    }
}
