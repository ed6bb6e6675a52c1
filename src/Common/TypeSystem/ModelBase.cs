using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// It provides support for property change notifications 
    /// and has a DisplayName property.  This class is abstract.
    /// </summary>
    [Serializable]
    public abstract class ModelBase : INotifyPropertyChanged, IDisposable, IDataErrorInfo
    {
        /// <summary>
        /// Starts false and becomes true only when the indexer is read while _Errors is empty, or
        /// when ClearValidationErrors runs.
        /// </summary>
        private bool _IsFullyValid = false;

        /// <summary>
        /// Keyed by property name, with the message as the value. Subclasses fill it, and the
        /// indexer reads it. Any entry makes IsFullyValid false at the next indexer read.
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, string> _Errors = new System.Collections.Generic.Dictionary<string, string>();

        #region Constructor

        protected ModelBase()
        {

        }

        #endregion // Constructor

        #region DisplayName

        /// <summary>
        /// Returns the user-friendly name of this object.
        /// Child classes can set this property to a new value,
        /// or override it to determine the value on-demand.
        /// </summary>
        public virtual string DisplayName { get; set; }

        #endregion // DisplayName

        #region Debugging Aides

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
                return;

            // An unknown name throws only when ThrowOnInvalidPropertyName is true. Otherwise the
            // method returns with no effect.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }


        /// <summary>
        /// Returns whether an exception is thrown when an invalid property name
        /// is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion
        #region GetPropertyName

        /// <summary>
        /// Raises PropertyChanged for all properties of this object.
        /// </summary>
        public void ForceUpdate()
        {
            // An empty property name tells WPF bindings that every property on this object
            // changed.
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Determines the property name from an expression
        /// e.g., `(() => this.Member)`.  The
        /// expression returns 'Member'.
        /// </summary>
        /// <typeparam name="TProperty">Datatype of the expression result</typeparam>
        /// <param name="propertyExpression">The expression used to retrieve the property name</param>
        public string GetPropertyName<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // The body must be a plain member access. A value-type property read through
            // Func<object> arrives wrapped in a Convert node and is rejected here, unlike in
            // PropertyName.
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null || !(memberExpression.Member is PropertyInfo)
                || !this.IsPropertyOfThis(memberExpression))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture,
                    "Expression must be of the form 'this.PropertyName'. Invalid expression '{0}'.",
                    propertyExpression),
                "propertyBLOCKED EXPRESSION;");
            }

            // Only the name is returned, so a property of the same name on another object yields
            // the same string.
            return memberExpression.Member.Name;
        }


        /// <summary>
        /// Retrieve the name of the property from an expression.
        /// </summary>
        /// <typeparam name="TProperty">Type of the property</typeparam>
        /// <param name="property">Expression passed in</param>
        /// <returns>Name of the property</returns>
        public string PropertyName<TProperty>(Expression<Func<TProperty>> property)
        {
            var lambda = (LambdaExpression)property;
            MemberExpression memberExpression;

            // A value-type property read through Func<object> is wrapped in a Convert node, so
            // unwrap it to reach the member. Any other body shape fails the cast with
            // InvalidCastException.
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }
            return memberExpression.Member.Name;
        }
        #endregion // GetPropertyName

        #region RaiseChanged

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for the
        /// specified property expression, passing the expression
        /// as the <see cref="System.ComponentModel.PropertyChangedEventArgs.PropertyName"/>.
        /// </summary>
        /// <typeparam name="TProperty">
        /// The object property type. Do not specify,
        /// type inference takes care of it in most cases.
        /// </typeparam>
        /// <param name="propertyExpression">
        /// The expression corresponding to the property which has changed.
        /// </param>
        protected void RaiseChanged<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null || !(memberExpression.Member is PropertyInfo)
                || !this.IsPropertyOfThis(memberExpression))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture,
                    "Expression must be of the form 'this.PropertyName'. Invalid expression '{0}'.",
                    propertyExpression),
                "propertyBLOCKED EXPRESSION;");
            }

            // Only the member name is passed, so handlers cannot tell which object the expression
            // read from.
            this.OnPropertyChanged(memberExpression.Member.Name);
        }


        /// <summary>
        /// Always returns true. The guard in GetPropertyName and RaiseChanged therefore checks only
        /// that the body is a property access.
        /// </summary>
        private bool IsPropertyOfThis(MemberExpression property)
        {
            // Ignoring my property and have everything work since I am always calling against one object.
            return true;
        }

        /// <summary>
        /// Strips a single Convert or ConvertChecked layer. Nested casts keep their inner layers.
        /// </summary>
        private System.Linq.Expressions.Expression RemoveCast(System.Linq.Expressions.Expression expression)
        {
            if (expression.NodeType == ExpressionType.Convert ||
                 expression.NodeType == ExpressionType.ConvertChecked)
            {
                return ((UnaryExpression)expression).Operand;
            }

            return expression;
        }
        #endregion // RaiseChanged

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copy to a local first, so a handler removed on another thread between the check and
            // the call cannot leave a null delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion // INotifyPropertyChanged Members
        #region IDisposable Members
        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            this.OnDispose();
        }

        /// <summary>
        /// Invoke this method from the Dispose() method of derived objects
        /// to do specialized teardown operations
        /// </summary>
        protected virtual void OnDispose()
        {
        }
        #endregion // IDisposable Members

        /// <summary>
        /// Indicates that all fields contained within a model are fully valid.
        /// </summary>
        public bool IsFullyValid
        {
            get { return _IsFullyValid; }
            set
            {
                _IsFullyValid = value;
                // Raises PropertyChanged on every set, even when the value is unchanged.
                RaiseChanged(()=>IsFullyValid);
            }
        }

        /// <summary>
        /// Part of the @IDataErrorInfo interface.  Unused, must be here for compilation.
        /// </summary>
        public string Error
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Part of the @IDataErrorInfo interface.
        /// </summary>
        /// <param name="columnName">Identifier to locate in the dictionary the corresponding error description.</param>
        /// <returns>String representation of the error corresponding to the error code.</returns>
        public string this[string columnName]
        {
            get 
            {
                // Every indexer read recomputes validity from the whole dictionary. Because of
                // that, each WPF validation of a single column also raises PropertyChanged for
                // IsFullyValid.
                IsFullyValid = (_Errors.Count == 0);

                // A null columnName makes ContainsKey throw ArgumentNullException. An unknown
                // column returns an empty string, which WPF treats as no error.
                if(_Errors.ContainsKey(columnName))
                {
                    return _Errors[columnName];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Clears all errors and reports back that the ModelBase is fully valid.
        /// </summary>
        public void ClearValidationErrors()
        {
            _Errors.Clear();
            // Goes through the setter, so bindings on IsFullyValid are notified.
            IsFullyValid = true;
        }
    }
}
