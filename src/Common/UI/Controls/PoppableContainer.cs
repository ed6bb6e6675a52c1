/*
 * Connects UI elements to the shared CommonUIErrorManager through two attached properties: an
 * anchor tag that registers an element as an anchor for error popups, and a popup placement that
 * is passed on to the manager. When used as a container, it also takes its error message fonts and
 * foreground from resource keys and asks the manager to realign its popups whenever the
 * container's size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Keysight.BenchVue.Common.UI.ErrorManager;

namespace Keysight.BenchVue.Common.UI.Controls
{
   public class PoppableContainer : UserControl
   {
      /// <summary>
      /// The tag names the element's anchor in the error manager. Its default is "".
      /// </summary>
      public static readonly DependencyProperty ErrorManagerAnchorTagProperty =
          DependencyProperty.RegisterAttached("ErrorManagerAnchorTag", typeof(string), typeof(PoppableContainer),
                           new FrameworkPropertyMetadata("", new PropertyChangedCallback(ErrorManagerAnchorTagChanged)));

      public static void SetErrorManagerAnchorTag(UIElement element, string value)
      {
         element.SetValue(ErrorManagerAnchorTagProperty, value);
      }
      public static string GetErrorManagerAnchorTag(UIElement element)
      {
         return (string)element.GetValue(ErrorManagerAnchorTagProperty);
      }

      public static void ErrorManagerAnchorTagChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
      {
         var uiElement = obj as UIElement;
         var errorAnchorName = args.NewValue as string;
         // The old tag is removed before the new one is added, so renaming a tag leaves a single
         // registration. An empty new tag only removes the old one.
         if (args.OldValue != null)
         {
            //user changed the anchor tag of a uielement.
            CommonUIErrorManager.Instance.RemoveAnchor(args.OldValue as string);
         }

         if (FrameworkElement.TagProperty != null && errorAnchorName != "")
         {
            //Register tag and the element
            CommonUIErrorManager.Instance.AddErrorAnchor(errorAnchorName, uiElement);
         }
      }

      /// <summary>
      /// Defaults to Right. The callback fires only when the value changes, so the manager is never
      /// told about elements left at Right.
      /// </summary>
      public static readonly DependencyProperty ErrorManagerPopupPlacementProperty =
         DependencyProperty.RegisterAttached("ErrorManagerPopupPlacement", typeof(PlacementMode), typeof(PoppableContainer),
                          new FrameworkPropertyMetadata(PlacementMode.Right, new PropertyChangedCallback(ErrorManagerPopupPlacementChanged)));

      public static void SetErrorManagerPopupPlacement(UIElement element, PlacementMode value)
      {
         element.SetValue(ErrorManagerPopupPlacementProperty, value);
      }
      public static PlacementMode GetErrorManagerPopupPlacement(UIElement element)
      {
         return (PlacementMode)element.GetValue(ErrorManagerPopupPlacementProperty);
      }

      public static void ErrorManagerPopupPlacementChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
      {
         var uiElement = obj as UIElement;
         var placementMode = (PlacementMode)args.NewValue;
         CommonUIErrorManager.Instance.ChangeErrorAnchorPopupPlacement(uiElement, placementMode);
      }

      public PoppableContainer()
      {
         this.SizeChanged += new SizeChangedEventHandler(PoppableContainer_SizeChanged);
         // set default fonts for errors
         this.SetResourceReference(Control.FontFamilyProperty, "WslMessageFontFamilyKey");
         // These are dynamic resource references, so the fonts and foreground follow any later
         // change to those resources.
         this.SetResourceReference(Control.FontSizeProperty, "WslMessageFontSizeKey");
         this.SetResourceReference(Control.FontStyleProperty, "WslMessageFontStyleKey");
         this.SetResourceReference(Control.FontWeightProperty, "WslMessageFontWeightKey");
         this.SetResourceReference(Control.ForegroundProperty, "Control.Static.Foreground");
      }

      void PoppableContainer_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Each size change of this container asks the manager to realign all of its popups.
         CommonUIErrorManager.Instance.RealignPopups();
      }
   }

}
