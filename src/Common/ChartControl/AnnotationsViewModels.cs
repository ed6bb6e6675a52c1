/*
 * Three view models that hold annotation and category state for display. The first is a list row
 * with time and trace as strings. The second is a category with visibility, a brush and an
 * annotation count. The third is a compact edit form that keeps the numeric time, the chosen trace
 * and category, and the lists to choose them from. Every setter stores its value in the backing
 * field, then passes an expression naming the property to RaiseChanged. Nothing checks whether the
 * value actually changed. Both annotation forms refer to CategoryItemViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Keysight.BenchVue.Common.ChartControl
{
    /// <summary>
    /// Time and Trace arrive as finished strings; this class converts nothing, so formatting
    /// happens before assignment.
    /// </summary>
    public class AnnotationItemViewModel : Keysight.BenchVue.Common.TypeSystem.ViewModelBase
    {
        string _Label;
        string _Time;
        string _Trace;
        CategoryItemViewModel _Category;
        /// <summary>
        /// A plain auto-property: unlike the other members, assigning ID never calls RaiseChanged.
        /// </summary>
        public int ID { get; set; }
        public string Label
        {
            get
            {
                return _Label; ;
            }
            set
            {
                _Label = value;
                RaiseChanged(() => Label);
            }
        }
        public string Time
        {
            get
            {
                return _Time; ;
            }
            set
            {
                _Time = value;
                RaiseChanged(() => Time);
            }
        }
        public string Trace
        {
            get
            {
                return _Trace; ;
            }
            set
            {
                _Trace = value;
                RaiseChanged(() => Trace);
            }
        }
        /// <summary>
        /// Holds a reference to a category object, so a change to that category's Label or Color is
        /// raised on the category, not here.
        /// </summary>
        public CategoryItemViewModel Category
        {
            get
            {
                return _Category; ;
            }
            set
            {
                _Category = value;
                RaiseChanged(() => Category);
            }
        }
    }


    /// <summary>
    /// IsVisible is a nullable bool, so it can hold a third state, null, besides true and false.
    /// Color is a Brush, not a color name.
    /// </summary>
    public class CategoryItemViewModel : Keysight.BenchVue.Common.TypeSystem.ViewModelBase
    {
        int _ID;
        bool? _IsVisible;
        string _Label;
        Brush _Color;
        int _AnnotationCount;

        public int ID
        {
            get
            {
                return _ID; ;
            }
            set
            {
                _ID = value;
                RaiseChanged(() => ID);
            }
        }
        public bool? IsVisible
        {
            get
            {
                return _IsVisible; ;
            }
            set
            {
                _IsVisible = value;
                RaiseChanged(() => IsVisible);
            }
        }
        public string Label
        {
            get
            {
                return _Label; ;
            }
            set
            {
                _Label = value;
                RaiseChanged(() => Label);
            }
        }
        public Brush Color
        {
            get
            {
                return _Color; ;
            }
            set
            {
                _Color = value;
                RaiseChanged(() => Color);
            }
        }

        /// <summary>
        /// A stored number that this class never computes; whoever counts the category's
        /// annotations must assign it.
        /// </summary>
        public int AnnotationCount
        {
            get
            {
                return _AnnotationCount; ;
            }
            set
            {
                _AnnotationCount = value;
                RaiseChanged(() => AnnotationCount);
            }
        }
    }

    /// <summary>
    /// Unlike the row form, Time stays a double here, and Trace is the chart object itself rather
    /// than its name.
    /// </summary>
    public class AnnotationItemCompactViewModel : Keysight.BenchVue.Common.TypeSystem.ViewModelBase
    {
        int _ID;
        string _Label;        
        double _Time;
        ChartObject _Trace;
        /// <summary>
        /// Replacing Traces or Categories as a whole goes through RaiseChanged, but adding to or
        /// removing from the existing collection does not touch these setters.
        /// </summary>
        ObservableCollection<ChartObject> _Traces;
        CategoryItemViewModel _Category;
        ObservableCollection<CategoryItemViewModel> _Categories;
        DateTime _EditDateTime;

        public int ID
        {
            get
            {
                return _ID; ;
            }
            set
            {
                _ID = value;
                RaiseChanged(() => ID);
            }
        }
        public string Label
        {
            get
            {
                return _Label; ;
            }
            set
            {
                _Label = value;
                RaiseChanged(() => Label);
            }
        }
        public double Time
        {
            get
            {
                return _Time; ;
            }
            set
            {
                _Time = value;
                RaiseChanged(() => Time);
            }
        }
        /// <summary>
        /// Trace is kept apart from Traces; nothing here checks that the chosen trace is in that
        /// list.
        /// </summary>
        public ChartObject Trace
        {
            get
            {
                return _Trace; ;
            }
            set
            {
                _Trace = value;
                RaiseChanged(() => Trace);
            }
        }
        public ObservableCollection<ChartObject> Traces
        {
            get
            {
                return _Traces;                
            }
            set
            {
                _Traces = value;
                RaiseChanged(() => Traces);
            }
        }
        /// <summary>
        /// Category is likewise not checked against Categories.
        /// </summary>
        public CategoryItemViewModel Category
        {
            get
            {
                return _Category; ;
            }
            set
            {
                _Category = value;
                RaiseChanged(() => Category);
            }
        }
        public ObservableCollection<CategoryItemViewModel> Categories
        {
            get
            {
                return _Categories; ;
            }
            set
            {
                _Categories = value;
                RaiseChanged(() => Categories);
            }
        }

        /// <summary>
        /// Only stored and raised here; this class never fills it in itself.
        /// </summary>
        public DateTime EditDateTime
        {
            get
            {
                return _EditDateTime;
            }
            set
            {
                _EditDateTime = value;
                RaiseChanged(() => EditDateTime);
            }
        }
    }
}
