/*
 * Exposes chart toolbar commands and localized tooltip strings for WPF data binding, and tracks
 * whether marker information is shown. Each command is created on the first read of its property
 * and cached in a field, so later reads return the same instance. MarkersInfoCommand flips the
 * private _isMarkersInfoVisible flag and raises change notifications for the three properties
 * computed from it: IsMarkersInfoVisible, MarkerMeasurementsToolTip and MarkerBtnImageColor. The
 * tooltip properties fetch their text from CommonStringProvider on every read rather than storing
 * it.
 */
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using Keysight.BenchVue.Common.Resources;
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.ChartControl
{
    public class ChartViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached command; stays null until ZoomInCommand is first read.
        /// </summary>
        ICommand zoomInCommand = null;
        public ICommand ZoomInCommand
        {
            get
            {
                // The first read builds a RelayCommand that ignores its parameter. Every later
                // read returns that same object.
                if (zoomInCommand == null)
                {
                    zoomInCommand = new RelayCommand((param) => ZoomIn());
                }

                return zoomInCommand;
            }
        }

        private void ZoomIn()
        {

        }

        ICommand markersInfoCommand = null;
        public ICommand MarkersInfoCommand
        {
            get
            {
                if (markersInfoCommand == null)
                {
                    markersInfoCommand = new RelayCommand((param) => MarkersInfo());
                }

                return markersInfoCommand;
            }
        }

        private void MarkersInfo()
        {
            // Toggles the flag. Because it starts as true, the first invocation hides the marker
            // info and the second shows it again.
            if (_isMarkersInfoVisible == false)
            {
                _isMarkersInfoVisible = true;
            }
            else
            {
                _isMarkersInfoVisible = false;
            }

            // All three properties are computed from _isMarkersInfoVisible, so each needs its own
            // notification. Without it, bound views would keep the old visibility, tooltip or
            // button color.
            RaiseChanged(() => IsMarkersInfoVisible);
            RaiseChanged(() => MarkerMeasurementsToolTip);
            RaiseChanged(() => MarkerBtnImageColor);
        }

        /// <summary>
        /// Initial value true means marker info starts visible. Only MarkersInfo changes this flag.
        /// </summary>
        bool _isMarkersInfoVisible = true;
        public Visibility IsMarkersInfoVisible
        {
            get
            {
                // Collapsed rather than Hidden, so the hidden element takes no layout space. Each
                // read also calls ShowVMarkers with the current state.
                if (_isMarkersInfoVisible)
                {
                    ShowVMarkers(true);
                    return Visibility.Visible;
                }
                else
                {
                    ShowVMarkers(false);
                    return Visibility.Collapsed;
                }
            }

            // Assigned values are discarded; the visible state changes only through
            // MarkersInfoCommand.
            set
            {

            }
        }

        private void ShowVMarkers(bool bShow)
        {

        }

        System.Windows.Input.ICommand showTimeStampCommand;
        public System.Windows.Input.ICommand ShowTimeStampCommand
        {
            get
            {
                if (showTimeStampCommand == null)
                {
                    // Built lazily like the other commands; the command parameter is ignored.
                    showTimeStampCommand = new RelayCommand((param) => this.ShowTimeStampORScanNO());
                }

                return showTimeStampCommand;
            }

        }

        void ShowTimeStampORScanNO()
        {

        }

        ICommand zoomOutCommand = null;
        public ICommand ZoomOutCommand
        {
            get
            {
                if (zoomOutCommand == null)
                {
                    zoomOutCommand = new RelayCommand((param) => ZoomOut());
                }

                return zoomOutCommand;
            }
        }

        private void ZoomOut()
        {

        }

        ChartComponent _chartComponent;
        public ChartComponent ChartComponent
        {
            get
            {
                return _chartComponent;
            }
            set
            {
                _chartComponent = value;
                // Notifies on every assignment, including when the same component is assigned
                // again.
                RaiseChanged<ChartComponent>(() => this.ChartComponent);
            }
        }

        public string InsertAnnotationToolTip
        {
            get
            {
                // The resource key equals the property name. The lookup runs on each read, so the
                // text follows whatever the string provider currently returns.
                return CommonStringProvider.Instance.AppStringProvider.GetString("InsertAnnotationToolTip");
            }
        }

        public string ZoomInRegionToolTip
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("ZoomInRegionToolTip");
            }
        }

        public string ZoomInToolTip
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("ZoomInToolTip");
            }
        }

        public string ZoomOutToolTip
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("ZoomOutToolTip");
            }
        }

        public string AutoScaleToolTip
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("AutoScaleToolTip");
            }
        }

        public string ChangeTraceColorToolTip
        {
            get
            {
                return CommonStringProvider.Instance.AppStringProvider.GetString("ChangeTraceColorToolTip");
            }
        }

        public string MarkerMeasurementsToolTip
        {
            get
            {
                // Both strings are looked up on every read, although only one is returned.
                string _showMarkerToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("ShowMarkersToolTip");
                string _hideMarkerToolTip = CommonStringProvider.Instance.AppStringProvider.GetString("HideMarkersToolTip");

                // Returns the "show" text while markers are hidden and the "hide" text while they
                // are visible, so the tooltip describes what the next click will do.
                if (_isMarkersInfoVisible == false)
                {
                    return _showMarkerToolTip;
                }
                else
                {
                    return _hideMarkerToolTip;
                }
            }
        }

        public string MarkerBtnImageColor
        {
            get
            {
                string hideImageColor = "#E2FFA500";
                string showImageColor = "Transparent";

                // While markers are hidden the button background is "Transparent"; while visible
                // it gets the hex color string.
                if (_isMarkersInfoVisible == false)
                {
                    return showImageColor;
                }
                else
                {
                    return hideImageColor;
                }
            }
        }
    }
}
