/*
 * Layout element carrying a label and a block of text, serialized by adding the text under one key
 * to the base ArgMap and read back by the protected ArgMap constructor.
 */
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.DataManagerShared
{
    public class TextLayout : LayoutElement
    {
        private string _Text;
        private const string TextLayoutTextArgKey = "TextLayoutTextArgKey";

        public TextLayout(string Label, string Text, LayoutElementFormator oFormator = null) : base(Label, oFormator)
        {
            _Text = Text;
        }

        protected TextLayout(ArgMap oKfmap) : base(oKfmap)
        {
            if (oKfmap.ContainsKey(TextLayoutTextArgKey))
            {
                _Text = oKfmap[TextLayoutTextArgKey] as string;
            }
        }

        public string Text { get { return _Text; } set { _Text = value; } }

        internal override ArgMap ToArgMap()
        {
            ArgMap oMap = null;
            lock (_SyncObject)
            {
                oMap = base.ToArgMap();
                // The key is written even when Text is null; on reading, as string yields null for
                // a non-string value.
                oMap[TextLayoutTextArgKey] = _Text;
            }

            return oMap;
        }

    }
}
