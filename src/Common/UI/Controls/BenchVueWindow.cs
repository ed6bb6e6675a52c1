/*
 * Defines a WPF window whose appearance comes from a themed style keyed by its own type, plus a
 * large set of dependency properties for that template to bind. These properties cover commands,
 * visibility flags, title-bar and ribbon content slots, notification and login state, and
 * demo-mode labels. The window supplies its own minimize and close commands, and callers assign
 * the other commands. Moving the window nudges every popup held in the error-popup dictionary so
 * each one is placed again against the window. UpdateStrings re-reads localized labels and passes
 * the refresh on to the chrome buttons once the template is applied. The constructor also calls
 * the static SetAlignment, which forces pop-up menus to use left alignment for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.ErrorManager;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.Resources.Resources;

namespace Keysight.BenchVue.Common.UI.Controls
{
	public class BenchVueWindow : Window
	{
		/// <summary>
		/// The default is read from the application resources when the type's static fields
		/// initialize. It is read once, not as a dynamic reference. Application.Current must
		/// already exist and hold a boxed double under that key, or the cast throws and the type
		/// cannot be initialized.
		/// </summary>
		public static readonly DependencyProperty TitleFontSizeProperty =
		DependencyProperty.Register("TitleFontSize", typeof(double), typeof(BenchVueWindow),
		new UIPropertyMetadata((double)Application.Current.Resources["WslCaptionFontSizeKey"]));

		public double TitleFontSize
		{
			get { return (double)GetValue(TitleFontSizeProperty); }
			set { SetValue(TitleFontSizeProperty, value); }
		}

		public static readonly DependencyProperty ShowCompactViewProperty =
		DependencyProperty.Register("ShowCompactView", typeof(bool), typeof(BenchVueWindow),
		new UIPropertyMetadata(false));

		public bool ShowCompactView
		{
			get { return (bool)GetValue(ShowCompactViewProperty); }
			set { SetValue(ShowCompactViewProperty, value); }
		}

		/// <summary>
		/// Defaults to null. Template elements bound to a null command have nothing to execute, so
		/// the owner of the window assigns this and most other command properties.
		/// </summary>
		public static readonly DependencyProperty HelpCommandProperty =
		DependencyProperty.Register("HelpCommand", typeof(ICommand), typeof(BenchVueWindow),
		new UIPropertyMetadata(null));

		public ICommand HelpCommand
		{
			get { return (ICommand)GetValue(HelpCommandProperty); }
			set { SetValue(HelpCommandProperty, value); }
		}

		/// <summary>
		/// The pop-in, close and minimize commands are exposed as bindable properties so the
		/// template's title-bar buttons can bind to them. Close and minimize are filled in by the
		/// constructor.
		/// </summary>
		public static readonly DependencyProperty PopInCommandProperty =
			DependencyProperty.Register("PopInCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand PopInCommand
		{
			get
			{
				return (ICommand)GetValue(PopInCommandProperty);
			}
			set
			{
				SetValue(PopInCommandProperty, value);
			}
		}

		public static readonly DependencyProperty CloseCommandProperty =
			DependencyProperty.Register("CloseCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand CloseCommand
		{
			get
			{
				return (ICommand)GetValue(CloseCommandProperty);
			}
			set
			{
				SetValue(CloseCommandProperty, value);
			}
		}

		public static readonly DependencyProperty MinimizeCommandProperty =
			DependencyProperty.Register("MinimizeCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand MinimizeCommand
		{
			get
			{
				return (ICommand)GetValue(MinimizeCommandProperty);
			}
			set
			{
				SetValue(MinimizeCommandProperty, value);
			}
		}

		/// <summary>
		/// The visibility flags below are plain booleans with true as the default. The template
		/// must convert them to Visibility itself.
		/// </summary>
		public static readonly DependencyProperty PopInVisibleProperty =
			DependencyProperty.Register("PopInVisible", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(true));
		public bool PopInVisible
		{
			get
			{
				return (bool)GetValue(PopInVisibleProperty);
			}
			set
			{
				SetValue(PopInVisibleProperty, value);
			}
		}

		/// <summary>
		/// Defaults to true even before the window is shown. Nothing in this class keeps it in step
		/// with WindowState, so whoever sets it must maintain it.
		/// </summary>
		public static readonly DependencyProperty IsMaximizedProperty =
			DependencyProperty.Register("IsMaximized", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(true));
		public bool IsMaximized
		{
			get
			{
				return (bool)GetValue(IsMaximizedProperty);
			}
			set
			{
				SetValue(IsMaximizedProperty, value);
			}
		}
		public static readonly DependencyProperty SettingsVisibleProperty =
			DependencyProperty.Register("SettingsVisible", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(true));
		public bool SettingsVisible
		{
			get
			{
				return (bool)GetValue(SettingsVisibleProperty);
			}
			set
			{
				SetValue(SettingsVisibleProperty, value);
			}
		}

		/// <summary>
		/// Unlike the boolean flags, this property is typed as Visibility. Template elements can
		/// therefore bind to it directly without a converter.
		/// </summary>
		public static readonly DependencyProperty TitleBarVisibleProperty =
			DependencyProperty.Register("TitleBarVisible", typeof(Visibility), typeof(BenchVueWindow),
				new UIPropertyMetadata(Visibility.Visible));
		public Visibility TitleBarVisible
		{
			get
			{
				return (Visibility)GetValue(TitleBarVisibleProperty);
			}
			set
			{
				SetValue(TitleBarVisibleProperty, value);
			}
		}

		public static readonly DependencyProperty MinimizeVisibleProperty =
			DependencyProperty.Register("MinimizeVisible", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(true));
		public bool MinimizeVisible
		{
			get
			{
				return (bool)GetValue(MinimizeVisibleProperty);
			}
			set
			{
				SetValue(MinimizeVisibleProperty, value);
			}
		}

		/// <summary>
		/// Holds a command, while DemoMode below holds the boolean state. The two are separate
		/// properties and nothing here links them.
		/// </summary>
		public static readonly DependencyProperty FlipDemoModeProperty =
		DependencyProperty.Register("FlipDemoMode", typeof(ICommand), typeof(BenchVueWindow),
			new PropertyMetadata(null));
		public ICommand FlipDemoMode
		{
			get
			{
				return (ICommand)GetValue(FlipDemoModeProperty);
			}
			set
			{
				SetValue(FlipDemoModeProperty, value);
			}
		}

		public static readonly DependencyProperty DemoModeProperty =
			DependencyProperty.Register("DemoMode", typeof(Boolean), typeof(BenchVueWindow),
				new PropertyMetadata(false));
		public Boolean DemoMode
		{
			get
			{
				return (Boolean)GetValue(DemoModeProperty);
			}
			set
			{
				SetValue(DemoModeProperty, value);
			}
		}

		public static readonly DependencyProperty MaximizeVisibleProperty =
			DependencyProperty.Register("MaximizeVisible", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(true));
		public bool MaximizeVisible
		{
			get
			{
				return (bool)GetValue(MaximizeVisibleProperty);
			}
			set
			{
				SetValue(MaximizeVisibleProperty, value);
			}
		}

		public static readonly DependencyProperty SettingsCommandProperty =
			DependencyProperty.Register("SettingsCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand SettingsCommand
		{
			get
			{
				return (ICommand)GetValue(SettingsCommandProperty);
			}
			set
			{
				SetValue(SettingsCommandProperty, value);
			}
		}

		/// <summary>
		/// The bottom-ribbon and three title-bar properties are content slots. Each takes an
		/// element that the template can host, and each stays empty (null) until a caller assigns
		/// one.
		/// </summary>
		public static readonly DependencyProperty BottomRibbonElementProperty =
			DependencyProperty.Register("BottomRibbonElement", typeof(FrameworkElement), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public FrameworkElement BottomRibbonElement
		{
			get
			{
				return (FrameworkElement)GetValue(BottomRibbonElementProperty);
			}
			set
			{
				SetValue(BottomRibbonElementProperty, value);
			}
		}

		public static readonly DependencyProperty TitleBarLeftContentProperty =
			DependencyProperty.Register("TitleBarLeftContent", typeof(FrameworkElement), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public FrameworkElement TitleBarLeftContent
		{
			get
			{
				return (FrameworkElement)GetValue(TitleBarLeftContentProperty);
			}
			set
			{
				SetValue(TitleBarLeftContentProperty, value);
			}
		}

		public static readonly DependencyProperty TitleBarCenterContentProperty =
			DependencyProperty.Register("TitleBarCenterContent", typeof(FrameworkElement), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public FrameworkElement TitleBarCenterContent
		{
			get
			{
				return (FrameworkElement)GetValue(TitleBarCenterContentProperty);
			}
			set
			{
				SetValue(TitleBarCenterContentProperty, value);
			}
		}

		public static readonly DependencyProperty TitleBarRightContentProperty =
			DependencyProperty.Register("TitleBarRightContent", typeof(FrameworkElement), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public FrameworkElement TitleBarRightContent
		{
			get
			{
				return (FrameworkElement)GetValue(TitleBarRightContentProperty);
			}
			set
			{
				SetValue(TitleBarRightContentProperty, value);
			}
		}

		/// <summary>
		/// The notification properties are defaulted off or null. The notification button stays
		/// hidden until NotificationButtonVisible is set to true.
		/// </summary>
		public static readonly DependencyProperty NotificationButtonVisibleProperty =
			DependencyProperty.Register("NotificationButtonVisible", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(false));
		public bool NotificationButtonVisible
		{
			get { return (bool)GetValue(NotificationButtonVisibleProperty); }
			set { SetValue(NotificationButtonVisibleProperty, value); }
		}

		public static readonly DependencyProperty NotificationCommandProperty =
			DependencyProperty.Register("NotificationCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand NotificationCommand
		{
			get { return (ICommand)GetValue(NotificationCommandProperty); }
			set { SetValue(NotificationCommandProperty, value); }
		}

		public static readonly DependencyProperty NotificationPopupOpenProperty =
			DependencyProperty.Register("NotificationPopupOpen", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(false));
		public bool NotificationPopupOpen
		{
			get { return (bool)GetValue(NotificationPopupOpenProperty); }
			set { SetValue(NotificationPopupOpenProperty, value); }
		}

		/// <summary>
		/// The metadata default is null rather than a new collection. A collection in the metadata
		/// would be one instance shared by every window, so each window needs its own list
		/// assigned.
		/// </summary>
		public static readonly DependencyProperty NotificationsListProperty =
			DependencyProperty.Register("NotificationsList", typeof(ObservableCollection<NotificationMessageModel>), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ObservableCollection<NotificationMessageModel> NotificationsList
		{
			get { return (ObservableCollection<NotificationMessageModel>)GetValue(NotificationsListProperty); }
			set { SetValue(NotificationsListProperty, value); }
		}

		/// <summary>
		/// Settings-menu content is typed as UIElement rather than FrameworkElement. Any visual
		/// element can fill the slot.
		/// </summary>
		public static readonly DependencyProperty SettingsMenuContentProperty =
			DependencyProperty.Register("SettingsMenuContent", typeof(UIElement), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public UIElement SettingsMenuContent
		{
			get { return (UIElement)GetValue(SettingsMenuContentProperty); }
			set { SetValue(SettingsMenuContentProperty, value); }
		}

		public static readonly DependencyProperty SettingsMenuCommandProperty =
			DependencyProperty.Register("SettingsMenuCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand SettingsMenuCommand
		{
			get { return (ICommand)GetValue(SettingsMenuCommandProperty); }
			set { SetValue(SettingsMenuCommandProperty, value); }
		}

		/// <summary>
		/// The login command and the logged-in and service-available flags are independent
		/// properties. Each must be updated by its owner, since setting one does not change the
		/// others.
		/// </summary>
		public static readonly DependencyProperty MidasLoginCommandProperty =
			DependencyProperty.Register("MidasLoginCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand MidasLoginCommand
		{
			get { return (ICommand)GetValue(MidasLoginCommandProperty); }
			set { SetValue(MidasLoginCommandProperty, value); }
		}

		public static readonly DependencyProperty IsMidasLoggedInProperty =
			DependencyProperty.Register("IsMidasLoggedIn", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(false));
		public bool IsMidasLoggedIn
		{
			get { return (bool)GetValue(IsMidasLoggedInProperty); }
			set { SetValue(IsMidasLoggedInProperty, value); }
		}

		public static readonly DependencyProperty IsMIDASServiceAvailableProperty =
			DependencyProperty.Register("IsMIDASServiceAvailable", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(false));
		public bool IsMIDASServiceAvailable
		{
			get { return (bool)GetValue(IsMIDASServiceAvailableProperty); }
			set { SetValue(IsMIDASServiceAvailableProperty, value); }
		}

		public static readonly DependencyProperty MIDASUserNameProperty =
			DependencyProperty.Register("MIDASUserName", typeof(String), typeof(BenchVueWindow),
				new UIPropertyMetadata(""));
		public string MIDASUserName
		{
			get { return (string)GetValue(MIDASUserNameProperty); }
			set { SetValue(MIDASUserNameProperty, value); }
		}

		public static readonly DependencyProperty FeedbackButtonCommandProperty =
			DependencyProperty.Register("FeedbackButtonCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand FeedbackButtonCommand
		{
			get { return (ICommand)GetValue(FeedbackButtonCommandProperty); }
			set { SetValue(FeedbackButtonCommandProperty, value); }
		}

		public static readonly DependencyProperty FeedbackSupportButtonCommandProperty =
			DependencyProperty.Register("FeedbackSupportButtonCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand FeedbackSupportButtonCommand
		{
			get { return (ICommand)GetValue(FeedbackSupportButtonCommandProperty); }
			set { SetValue(FeedbackSupportButtonCommandProperty, value); }
		}

		public static readonly DependencyProperty FeedbackButtonVisibleProperty =
			DependencyProperty.Register("FeedbackButtonVisible", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(false));
		public bool FeedbackButtonVisible
		{
			get { return (bool)GetValue(FeedbackButtonVisibleProperty); }
			set { SetValue(FeedbackButtonVisibleProperty, value); }
		}

		/// <summary>
		/// The change callback is attached in the metadata. WPF invokes it only when the effective
		/// value actually changes, not when the same value is set again.
		/// </summary>
		public static readonly DependencyProperty SettingsMenuOpenProperty =
			DependencyProperty.Register("SettingsMenuOpen", typeof(bool), typeof(BenchVueWindow),
				new UIPropertyMetadata(false, new PropertyChangedCallback(HandleSettingsMenuOpenChanged)));
		public bool SettingsMenuOpen
		{
			get { return (bool)GetValue(SettingsMenuOpenProperty); }
			set { SetValue(SettingsMenuOpenProperty, value); }
		}

		/// <summary>
		/// Receives the window as obj, with the old and new values in args. The body has no
		/// statements, so a change only reaches bindings.
		/// </summary>
		public static void HandleSettingsMenuOpenChanged(
			DependencyObject obj,
			DependencyPropertyChangedEventArgs args
		)
		{
		}

		/// <summary>
		/// The mouse enter and leave commands for the title bar and bottom border are plain slots.
		/// This class never executes them.
		/// </summary>
		public static readonly DependencyProperty TitleBarMouseEnterCommandProperty =
			DependencyProperty.Register("TitleBarMouseEnterCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand TitleBarMouseEnterCommand
		{
			get { return (ICommand)GetValue(TitleBarMouseEnterCommandProperty); }
			set { SetValue(TitleBarMouseEnterCommandProperty, value); }
		}

		public static readonly DependencyProperty TitleBarMouseLeaveCommandProperty =
			DependencyProperty.Register("TitleBarMouseLeaveCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand TitleBarMouseLeaveCommand
		{
			get { return (ICommand)GetValue(TitleBarMouseLeaveCommandProperty); }
			set { SetValue(TitleBarMouseLeaveCommandProperty, value); }
		}

		public static readonly DependencyProperty BottomBorderMouseEnterCommandProperty =
			DependencyProperty.Register("BottomBorderMouseEnterCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand BottomBorderMouseEnterCommand
		{
			get { return (ICommand)GetValue(BottomBorderMouseEnterCommandProperty); }
			set { SetValue(BottomBorderMouseEnterCommandProperty, value); }
		}

		public static readonly DependencyProperty BottomBorderMouseLeaveCommandProperty =
			DependencyProperty.Register("BottomBorderMouseLeaveCommand", typeof(ICommand), typeof(BenchVueWindow),
				new UIPropertyMetadata(null));
		public ICommand BottomBorderMouseLeaveCommand
		{
			get { return (ICommand)GetValue(BottomBorderMouseLeaveCommandProperty); }
			set { SetValue(BottomBorderMouseLeaveCommandProperty, value); }
		}

		/// <summary>
		/// Lock object guarding ErrorPopups. Any code that adds or removes popups must take it, or
		/// RealignPopups could enumerate the dictionary while it is being changed and throw.
		/// </summary>
		private object ErrorCollectionLock = new object();
		/// <summary>
		/// Popups keyed by string that RealignPopups nudges when the window moves. It is created in
		/// the constructor, before any window event can fire.
		/// </summary>
		private Dictionary<string, System.Windows.Controls.Primitives.Popup> ErrorPopups;

		/// <summary>
		/// Overrides the default style key for this type so that WPF looks up the theme style
		/// registered for BenchVueWindow instead of the plain Window style.
		/// </summary>
		static BenchVueWindow()
		{
			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(BenchVueWindow), new FrameworkPropertyMetadata(typeof(BenchVueWindow),
				FrameworkPropertyMetadataOptions.AffectsRender));
		}

		/// <summary>
		/// Resolves the style, subscribes to window events, installs the built-in commands and
		/// creates the popup dictionary.
		/// </summary>
		public BenchVueWindow()
		{
			// Uses a dynamic resource reference keyed by the type. The window picks up a style
			// defined in application resources and follows it if that resource is replaced later.
			this.SetResourceReference(FrameworkElement.StyleProperty, DefaultStyleKey);

			// The state-changed and size-changed handlers have no statements. Only Loaded and
			// LocationChanged do work.
			Loaded += TaruWindow_Loaded;
			StateChanged += TaruWindow_StateChanged;
			SizeChanged += TaruWindow_SizeChanged;
			LocationChanged += TaruWindow_LocationChanged;

			// The command parameter is ignored; both commands act on this window instance.
			MinimizeCommand = new RelayCommand((param) => HandleMinimizeCommand());
			CloseCommand = new RelayCommand((param) => HandleCloseCommand());
			ErrorPopups = new Dictionary<string, Popup>();
			// Runs on every construction, but SetAlignment only acts while the system value is
			// still true.
			SetAlignment();
		}

		/// <summary>
		/// SystemParameters.MenuDropAlignment is true when pop-up menus open right-aligned to their
		/// item, which is the right-handed tablet setting. This method forces the process-wide
		/// cached value to false.
		/// </summary>
		public static void SetAlignment()
		{
			if (SystemParameters.MenuDropAlignment)
			{
				var t = typeof(SystemParameters);
				// The cached value lives in a private static field of SystemParameters, reached by
				// reflection. Writing it changes menu alignment for every window in the process.
				var field = t.GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
				field.SetValue(null, false);

				// Reads the property again after the field is written.
				var value = SystemParameters.MenuDropAlignment;
			}
		}

		/// <summary>
		/// Popups do not follow their owner window when it moves, so each move triggers a
		/// re-placement of the error popups.
		/// </summary>
		private void TaruWindow_LocationChanged(object sender, EventArgs e)
		{
			RealignPopups();
		}

		/// <summary>
		/// Refreshes the demo-mode label and tooltip from the resource class so bindings show the
		/// current resource values.
		/// </summary>
		public void UpdateStrings()
		{
			DemoModeSTring = Keysight.BenchVue.Common.Resources.Resources.CommonStrings.CommonUIExitDemoLabel;
			DemoModeSTringTT = Keysight.BenchVue.Common.Resources.Resources.CommonStrings.CommonUIExitDemoLabelTT;
			// GetTemplateChild returns null until the template has been applied, so before that
			// only the two string properties are refreshed. If the named part exists but is of a
			// different type, the cast throws.
			var wcr = (WindowControlButtons)this.GetTemplateChild("WindowChromeButtons");
			if (wcr != null)
			{
				wcr.UpdateString();
			}
		}

		private void TaruWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		/// <summary>
		/// The field name differs from the registered name. Bindings and styles must use
		/// "DemoModeSTring", the name passed to Register, not the field name.
		/// </summary>
		public static readonly DependencyProperty DemoModeStrProperty =
						  DependencyProperty.Register("DemoModeSTring", typeof(String), typeof(BenchVueWindow),
							  new UIPropertyMetadata(""));

		public String DemoModeSTring
		{
			get { return (String)GetValue(DemoModeStrProperty); }
			set { SetValue(DemoModeStrProperty, value); }
		}

		public static readonly DependencyProperty DemoModeSTringTTProperty =
						  DependencyProperty.Register("DemoModeSTringTT", typeof(String), typeof(BenchVueWindow),
							  new UIPropertyMetadata(""));

		public String DemoModeSTringTT
		{
			get { return (String)GetValue(DemoModeSTringTTProperty); }
			set { SetValue(DemoModeSTringTTProperty, value); }
		}

		private void TaruWindow_StateChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// ActualHeight and ActualWidth hold measured values only after layout, so they are
		/// captured at Loaded rather than in the constructor.
		/// </summary>
		private void TaruWindow_Loaded(object sender, RoutedEventArgs e)
		{
			previousHeight = ActualHeight;
			previousWidth = ActualWidth;
		}

		double previousHeight;
		double previousWidth;
		/// <summary>
		/// Setting WindowState raises StateChanged on the window.
		/// </summary>
		public void HandleMinimizeCommand()
		{
			WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Close raises the Closing event first, so a Closing handler can cancel it and leave the
		/// window open.
		/// </summary>
		public void HandleCloseCommand()
		{
			this.Close();
		}

		/// <summary>
		/// Looks a name up in the window's control template. Any exception, such as when no
		/// template is set, is swallowed, so callers get null both when the name is absent and when
		/// the lookup fails.
		/// </summary>
		private object GetElementByName(string name)
		{
			object ret;
			try
			{
				ret = Template.FindName(name, this);
			}
			catch (Exception ex)
			{
				return null;
			}
			return ret;
		}

		/// <summary>
		/// Walks every popup in ErrorPopups while holding ErrorCollectionLock.
		/// </summary>
		private void RealignPopups()
		{
			//
			// In order to realign a popup in the perfect location,
			// we have to offset it just a bit in one direction
			// and then offset it back again. This forces it
			// to re-align itself.
			//
			lock (ErrorCollectionLock)
			{
				foreach (var popup in ErrorPopups.Values)
				{
					// The net offset is unchanged: for example 0 becomes 1 and then 0 again. Each
					// change makes the popup recompute its position against the window's new
					// location.
					popup.HorizontalOffset += 1;
					popup.HorizontalOffset -= 1;
				}
			}
		}
	}
}
