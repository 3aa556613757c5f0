/*
 * Carries a map object's position and size as four strings, filled from the MapSize JSON column;
 * nothing here parses them into numbers.
 */
namespace WebServer.Map.MapItem.NewCountLabel.Model
{
    public class MMapSize
    {
        public MMapSize()
        {
            
        }

        public string left
        {
            get;
            set;
        }

        public string top
        {
            get;
            set;
        }

        public string width
        {
            get;
            set;
        }
        public string height
        {
            get;
            set;
        }
    }
}
