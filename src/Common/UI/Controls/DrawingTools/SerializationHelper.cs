/*
 * Wraps a canvas's graphics for XML serialization under a "Graphics" root element. The converting
 * constructor turns each GraphicsBase in a VisualCollection, in collection order, into the
 * serializable object returned by its CreateSerializedObject. XmlSerializer needs the empty
 * constructor to rebuild an instance when reading.
 */
namespace Keysight.BenchVue.Common.UI.Controls.DrawingTools
{
    using System;
    using System.Collections;
    using System.Xml.Serialization;
    using System.Windows.Media;

    [XmlRoot("Graphics")]
    public class SerializationHelper
    {
        private PropertiesGraphicsBase[] graphics;

        public SerializationHelper()
        {
        }

        public SerializationHelper(VisualCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            graphics = new PropertiesGraphicsBase[collection.Count];

            var i = 0;
            IEnumerator e = collection.GetEnumerator();
            while (e.MoveNext())
            {
                // Every element must be a GraphicsBase, or the cast throws InvalidCastException.
                var current = (GraphicsBase)e.Current;
                graphics[i++] = current.CreateSerializedObject();
            }
        }

        /// <summary>
        /// These attributes list every derived type XmlSerializer may write or read in the array;
        /// serializing an element of any other derived type fails.
        /// </summary>
        [XmlArrayItem(typeof(PropertiesGraphicsEllipse))]
        [XmlArrayItem(typeof(PropertiesGraphicsLine))]
        [XmlArrayItem(typeof(PropertiesGraphicsArrow))]
        [XmlArrayItem(typeof(PropertiesGraphicsPolyLine))]
        [XmlArrayItem(typeof(PropertiesGraphicsRectangle))]
        [XmlArrayItem(typeof(PropertiesGraphicsText))]
        public PropertiesGraphicsBase[] Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }
    }
}
