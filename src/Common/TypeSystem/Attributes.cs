using System;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Text attribute that has reference to GUI text
    /// </summary>
    public class GUITextAttribute : Attribute
    {
        private string text;
        /// <summary>
        /// Only holds a text key, which is fixed once the constructor sets it.
        /// </summary>
        public GUITextAttribute(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }
    }

    /// <summary>
    /// Text attribute that has reference to Resource text
    /// </summary>
    public class ResourceTextAttribute : Attribute
    {
        private string text;
        /// <summary>
        /// Same shape as GUITextAttribute, but the key refers to resource text.
        /// </summary>
        public ResourceTextAttribute(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }
    }
}
