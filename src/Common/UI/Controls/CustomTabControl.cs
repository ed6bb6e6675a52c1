/*
 * A tab control whose automation peer reports, besides the standard children, peers found by
 * walking its visual tree. The walk is depth first: an element that has its own peer is added and
 * not searched further, and an element without one is searched through its children.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace Keysight.BenchVue.Common.UI.Controls
{
    public class CustomTabControl : TabControl
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new GenericAutomationPeer(this);
        }
    }

    //Generic AutomationPeer that also exposes the peers of its visual child elements
    public class GenericAutomationPeer : UIElementAutomationPeer
    {
        public GenericAutomationPeer(System.Windows.UIElement owner) : base(owner) { }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            var children = base.GetChildrenCore();
            // If the base returns null, null is passed on and no visual-tree peers are added.
            if (children != null) {
                children.AddRange(GetChildPeers(Owner));
            }

            return children;
        }

        private List<AutomationPeer> GetChildPeers(System.Windows.UIElement element)
        {
            var automationPeers = new List<AutomationPeer>();

            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element); i++) {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(element, i) as System.Windows.UIElement;

                if (child != null) {
                    // Returns the element's peer, creating it if needed, or null when the element
                    // has none; null makes the walk descend into that element.
                    var automationPeer = CreatePeerForElement(child);
                    if (automationPeer != null) {
                        automationPeers.Add(automationPeer);
                    } else {
                        automationPeers.AddRange(GetChildPeers(child));
                    }
                }
            }

            return automationPeers;
        }
    }
}
