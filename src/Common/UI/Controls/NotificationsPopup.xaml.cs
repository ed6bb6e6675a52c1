namespace Keysight.BenchVue.Common.UI.Controls
{
    #region Import Directives

    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using KErrMgr = Keysight.BenchVue.Common.UI.ErrorManager;

    #endregion      

    /// <summary>
    /// Interaction logic for NotificationsPopup.xaml
    /// </summary>
    public partial class NotificationsPopup : Popup
    {
        #region Public Methods

        /// <summary>
        /// The dependency properties "ItemsSource" associated with the NotificationsPopup
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<KErrMgr.NotificationMessageModel>), typeof(NotificationsPopup),
                                              new UIPropertyMetadata(null, HandleItemsSourceChanged));

        /// <summary>
        /// A collection of NotificationMessageModel items which the Popup will use to displays a list of
        /// NotificationMessage controls via the ItemPresentor with default ItemTemplate.
        /// </summary>
        public ObservableCollection<KErrMgr.NotificationMessageModel> ItemsSource
        {
            get
            {
                // An ObservableCollection lets the ItemsControl follow adds and removes without
                // this property being set again.
                return (ObservableCollection<KErrMgr.NotificationMessageModel>)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// An event for change in Items Source for the Notification Popup
        /// </summary>
        /// <param name="obj">DependencyObject being changed</param>
        /// <param name="args">Event Data</param>
        public static void HandleItemsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var notification = args.NewValue as ObservableCollection<KErrMgr.NotificationMessageModel>;
        }

        /// <summary>
        /// The dependency properties "ItemTemplate" associated with the NotificationsPopup
        /// </summary>
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(NotificationsPopup),
                                                    new UIPropertyMetadata(null));

        /// <summary>
        /// The DataTemplate which the popup will use to visually display each of the
        /// NotificationMessage models in the list of ItemsSource.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Zero arg constructor for the NotificationsPopup control.
        /// </summary>
        public NotificationsPopup()
        {
            InitializeComponent();
            this.Loaded += NotificationsPopup_Loaded;
        }

        #endregion

        #region Private Methods

        private void NotificationsPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // This check runs in Loaded rather than the constructor because values set in the
            // consuming markup are applied after the constructor. A template given there is
            // therefore already present here and is kept. FindResource throws if the key is
            // missing from the popup's resources. The default template binds only Severity,
            // Message and DateTime, so click and help actions do not reach the items.
            if (ItemTemplate == null)
            {
                ItemTemplate = FindResource("NotificationPopupDefaultItemTemplate") as DataTemplate;
            }
        }


        #endregion      
    }
}
