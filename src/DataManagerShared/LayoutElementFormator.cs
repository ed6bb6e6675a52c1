/*
 * Holds an optional font for a layout element and turns it into a string, or back, under one
 * ArgMap key. FontConverter is used in both directions, so CreateInstance can read back what
 * ToArgMap wrote.
 */
using System.Drawing;
using System.Text;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class LayoutElementFormator
    {
        private Font _Font;
        private const string FontKey = "LayoutElementFontKey";

        public LayoutElementFormator()
        {
            _Font = null;
        }

        public static LayoutElementFormator CreateInstance(ArgMap oKfmap)
        {
            LayoutElementFormator oFormator = null;

            oFormator = new LayoutElementFormator();
            
            // A map without the key, or with an empty string under it, gives a formator whose
            // ItemFont stays null.
            if (oKfmap.ContainsKey(FontKey))
            {
                
                var ostring = oKfmap.GetString(FontKey, "");
                if(!string.IsNullOrEmpty(ostring))
                {
                    FontConverter ftConverter = new FontConverter();
                    oFormator.ItemFont = ftConverter.ConvertFromString(ostring) as Font;
                    ftConverter = null;
                }
            }

            return oFormator;

        }

        public Font ItemFont
        {
            get { return _Font;}
            set { _Font = value; }
        }

        internal virtual ArgMap ToArgMap()
        {
            ArgMap oMap = new ArgMap();

            // Writes nothing when no font is set, so CreateInstance on the result leaves ItemFont
            // null.
            if (_Font != null)
            {
                FontConverter ftConverter = new FontConverter();

                var ostring =  ftConverter.ConvertToString(_Font);
                oMap[FontKey] = ostring;
            }

            return oMap;
        }

    }

}
