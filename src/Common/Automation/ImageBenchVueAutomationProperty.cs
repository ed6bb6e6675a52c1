/*
 * Carries a screen image as the property's value, for get-only automation access. ToArgMap adds
 * the image's own ArgMap under one fixed key, and only when an image is present. PropFromArgMap
 * resets the image to null and rebuilds it from that key if the key is found, so a round trip
 * without an image stays empty. The save-dialog titles, file name, extension and auto-open flag
 * are not part of this serialization.
 */
using Keysight.BenchVue.DataManagerShared;
using Keysight.CommunicationsFabric.Protocol;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.Automation
{
    public class ImageBenchVueAutomationProperty : BenchVueAutomationProperty, IImageBenchVueAutomationProperty
    {
        private BVImage _image = null;

        private const string ImageArgKey = "ImageArgKey";

        public Dictionary<enumLanguages, string> DefaultSaveDialogTitle { get; set; }
        public Dictionary<enumLanguages, string> DefaultSaveTitle { get; set; }
        public Dictionary<enumLanguages, string> DefaultSaveTemporalTitle { get; set; }
        public Dictionary<enumLanguages, string> DefaultSaveAllTitle { get; set; }
        public string DefaultFullyQualifiedSaveFileName { get; set; }
        public string ImageDataFileExtension { get; set; }
        public bool showOptionToAutoOpen { get; set; }

        /// <summary>
        /// Constructs the property with defalut values of getters and setters.
        /// </summary>
        public ImageBenchVueAutomationProperty()
        {
            this.PropertyType = BenchVueAutomationPropertyTypes.Image;
            this.SupportsSweep = this.SupportsSet = false;
            this.SupportsGet = true;
        }

        /// <summary>
        /// Assigning anything other than a BVImage or null throws InvalidCastException from the
        /// cast.
        /// </summary>
        public override object Value { get => this._image; set => this._image = (BVImage)value; }

        public override ArgMap ToArgMap()
        {
            var map = base.ToArgMap();

            if (_image != null)
            {
                map[ImageArgKey] = _image.ToArgMap();
            }
           
            return map;
        }

        public override void PropFromArgMap(ArgMap map)
        {
            this._image = null;
            if (map.ContainsKey(ImageArgKey) == true) {
                var args = (ArgMap)map[ImageArgKey];
                this._image = new BVImage(args);
            }
        }
    }
}
