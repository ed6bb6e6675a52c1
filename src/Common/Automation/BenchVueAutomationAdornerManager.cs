namespace Keysight.BenchVue.Common.Automation
{
    using Keysight.BenchVue.Common.UI.Controls;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Documents;

    /// <summary>
    /// Class of individual instance to store and retrieve the adorner for each property wrapper, to make it easier for external programs to find the property wrapper and make any changes as desired.
    /// </summary>
    public class BenchVueAutomationAdornerManager
    {
        /// <summary>
        /// The one instance of the class that will exist during the interactive session.
        /// This will be created at the first request, then stored for all proceeding requests.
        /// We are using the lock storage object just as a simple way of making this class thread safe, that isn't actually necessary for this class.
        /// </summary>
        private static object syncRoot = new object();                 // Storage object used for locking before creating an instance of the class the first time.
        /// <summary>
        /// volatile so the unlocked null check in Instance only sees an instance that another
        /// thread has fully constructed and published.
        /// </summary>
        private static volatile BenchVueAutomationAdornerManager instance; // Storage object used to validate existance of a saved instance of the class.

        /// <summary>
        /// Constructor is private to prevent any code from doing a new of the class, have to use the static accessor to get it.
        /// </summary>
        private BenchVueAutomationAdornerManager()
        {
            // Keyed by element, so each element tracks at most one adorner. RemoveAdorner uses
            // this key to find what to take off the layer.
            this.OpenAdorners = new Dictionary<UIElement, AdornerContentPresenter>();
        }

        /// <summary>
        /// A means of reading the instance of the class from across assemblies
        /// </summary>
        public static BenchVueAutomationAdornerManager Instance
        {
            get
            {
                // First check if the instance has already been set, if not lock access
                // so that only one instance gets created
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // If we were locked for access by the instance not yet being created,
                        // have to check again when the lock is released to make sure someone 
                        // else wasn't created it while we were waiting for the lock.
                        if (instance == null)
                        {
                            // Okay, still hasn't been created, go ahead and create it now.
                            instance = new BenchVueAutomationAdornerManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// List of displayed adorners that can be accessed as needed across the system.
        /// </summary>
        public Dictionary<UIElement, AdornerContentPresenter> OpenAdorners;

        /// <summary>
        /// Adds an adorner to the adorner layer containing the passed in Automation Child Panel or UIElement
        /// </summary>
        /// <param name="element">Panel or UIElement to look up adorner layer for and add the passed in adorner to</param>
        /// <param name="adorner">Content Presenter that contains the content that needs to be displayed within the adorner that will be added</param>
        public void AddAdorner(UIElement element, AdornerContentPresenter adorner)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);

            // GetAdornerLayer returns null when no ancestor provides an adorner layer, for example
            // before the element is in a visual tree. In that case nothing is added or recorded,
            // so a later RemoveAdorner finds nothing to remove.
            if (layer == null)
            {
                // We don't have an adorner layer to show the adorners in
                return;
            }

            // Add the adorner presenter to the layer
            layer.Add(adorner);

            // Add the adorner to the open adorners dictionary for later retrieval.
            if (!this.OpenAdorners.Keys.Contains(element))
            {
                // If the element already has an entry, the new adorner is still added to the
                // layer, but the dictionary keeps the first one. RemoveAdorner then removes only
                // that first adorner.
                this.OpenAdorners.Add(element, adorner);
            }
        }

        /// <summary>
        /// Helper delegate that can be called to remove an adorner from the adorner layer of the passed in Panel or UIElement
        /// </summary>
        /// <param name="element">Panel or UIElement containing the adorner layer to look for adorner in </param>
        public void RemoveAdorner(UIElement element)
        {
            if (!this.OpenAdorners.Keys.Contains(element))
            {
                // Element we are looking to remove an adorner from is not in our list of items to work with
                return;
            }

            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);

            // If the layer cannot be found now, the entry stays in the dictionary, so a later call
            // can still remove the adorner.
            if (layer != null)
            {
                layer.Remove(this.OpenAdorners[element]);
                this.OpenAdorners.Remove(element);
            }
        }
    }
}
