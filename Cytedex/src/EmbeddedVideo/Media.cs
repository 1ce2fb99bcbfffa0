/*
 * Holds one embedded video's identifiers, thumbnail and substream, with a Type that defaults to
 * "arkena" and may only be changed to another accepted name.
 */
using System;

namespace Cytedex.EmbeddedVideo
{
    public class Media
    {
        private string _type = "arkena";
        public string Type {
            get { return _type; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("Can not set null or empty value to Type");
                // String.Equals is ordinal and case-sensitive, so "YouTube" or " arkena" throws
                // here and the old value is kept.
                if (!String.Equals("youtube", value) && !String.Equals("arkena", value))
                    throw new ArgumentException("Invalid value of Type: " + value + " Value must match one enum name in PressEngine.ArticleVideo.VideoType");
               
                _type = value;
            }
        }
        public string MediaId { get; set; }
        public string Thumbnail { get; set; }
        public string Substream { get; set; }
    }
}
