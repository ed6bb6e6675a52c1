/*
 * Describes one tutorial bubble: its target element, placement mode, the offsets that dragging
 * adjusts, the canvas it is drawn on and its TutorialContent. Tag and ContentKey are mirrored into
 * the content object whenever they are set.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace Keysight.BenchVue.Common.Tutorial
{
    public class TutorialInfo
    {
        public PlacementMode Placement;
        public UIElement TargetElement;
        public UIElement PositionReference;
        public TutorialContent Content;
        public Canvas Canvas;
        public double OldXOffset;
        public double OldYOffset;
        public double XOffset;
        public double YOffset;
        public bool WasClosed;
        private string _Tag;
        private string _ContentKey;

        public string Tag
        {
            get { return _Tag; }
            // The setter writes through to Content, so Content must already exist; both
            // constructors create it first.
            set { _Tag = value; Content.Tag = value; }
        }
        public string ContentKey
        {
            get { return _ContentKey; }
            set { _ContentKey = value; Content.ContentKey = value; }
        }
        public TutorialInfo(UIElement element)
        {
            TargetElement = element;
            Content = new TutorialContent();
        }
        /// <summary>
        /// Content is created before Tag is set because the Tag setter writes into it;
        /// TargetElement stays null with this constructor.
        /// </summary>
        public TutorialInfo(String tag)
        {
            Content = new TutorialContent();
            Tag = tag;

        }
        /// <summary>
        /// Does nothing when no ContentKey has been set.
        /// </summary>
        public void GetContent()
        {
            if (ContentKey != null)
            {
                Content.ContentKey = ContentKey;
                Content.ReadContent();
            }
        }
    }

       
}
