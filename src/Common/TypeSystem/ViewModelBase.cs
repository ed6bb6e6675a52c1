using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace Keysight.BenchVue.Common.TypeSystem
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// Provides support for Property Chnaged events, DataValidationErrors, and raising an event via an Expression.
    /// </summary>
    /// <remarks>
    /// This class provides convenience methods to avoid use of strings to reference attribute names in client.  Also
    /// exposes the PropoertyChanged handler to be inherited in subclasses.
    /// </remarks>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable, IDataErrorInfo
    {
        #region Private Members
        private bool _IsFullyValid = false;
        #endregion

        #region Constructor
        protected ViewModelBase() { }
        #endregion

        #region Properties
        public virtual string DisplayName { get; protected set; }
        #endregion

        #region --- Debugger Methods ---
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
            {
                // An empty name is accepted because it stands for all properties.
                return;
            }

            // Calls to this method are removed by the compiler unless DEBUG is defined. With the
            // default ThrowOnInvalidPropertyName of false, a bad name is silently ignored.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown when an invalid property name is passed to the VerifyPropertyName method.  
        /// The default value is false, but subclasses used by unit tests might  
        /// override this property's getter to return true. 
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        #endregion // Debugging Aides
                        
        /// <summary>
        /// Raises PropertyChanged for all properties.
        /// </summary>
        public void ForceUpdate()
        {
            // An empty property name tells WPF bindings that every property has changed.
            OnPropertyChanged(string.Empty);
        }

        #region --- Raise PropertyChanged ---
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <typeparam name="TProperty">The type of the property that
        /// has a new value.</typeparam>
        /// <param name="propertyExpression">A lambda expression representing the property
        /// that has a new value.</param>
        /// <exception cref="System.ArgumentException">
        /// If the <see cref="propertyExpression"/> is not the expected Lambda.
        /// </exception>
        /// <example>
        /// RaisedChanged(() => this.PropertyName);
        /// </example>
        protected void RaiseChanged<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // Only a direct property access is accepted. For example, () => this.IsFullyValid
            // raises "IsFullyValid", while a method call or field access throws ArgumentException.
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null ||
                !(memberExpression.Member is PropertyInfo) ||
                !IsPropertyOfThis(memberExpression))
                throw new ArgumentException(string.Format(
                  CultureInfo.CurrentCulture,
                  "Expression must be of the form 'this.PropertyName'. Invalid expression '{0}'.", propertyExpression), "property");

            OnPropertyChanged(memberExpression.Member.Name);
        }

        /// <summary>
        /// Get the Property Name.
        /// </summary>
        /// <typeparam name="TProperty">Calling Class</typeparam>
        /// <param name="propertyExpression">Property Expression</param>
        /// <returns>String. name of the property</returns>
        public string GetPropertyName<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null ||
                !(memberExpression.Member is PropertyInfo) ||
                !IsPropertyOfThis(memberExpression))
                throw new ArgumentException(string.Format(
                  CultureInfo.CurrentCulture,
                  "Expression must be of the form 'this.PropertyName'. Invalid expression '{0}'.", propertyExpression), "property");

            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Get the name of a property value reference.
        /// </summary>
        /// <typeparam name="TProperty">Property type</typeparam>
        /// <param name="property">The property expression to check.</param>
        /// <returns>Returns the name of the property.</returns>
        public string PropertyName<TProperty>(Expression<Func<TProperty>> property)
        {
            var lambda = (LambdaExpression)property;
            MemberExpression memberExpression;
            // Handles the Convert node the compiler adds when the property type differs from
            // TProperty, as when an int property is read as object.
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

        /// <summary>
        /// Check the validity of the member that is invoking it.
        /// </summary>
        /// <param name="property">Member expresson to check.</param>
        /// <returns>Always true.</returns>
        private bool IsPropertyOfThis(MemberExpression property)
        {
            // Always returns true, so a property of any object passes the check in RaiseChanged
            // and GetPropertyName.
            return true;
        }

        /// <summary>
        /// Fix for weird behavior related to ConvertCheck.
        /// </summary>
        /// <see cref="http://stackoverflow.com/questions/1672267/c-sharp-generic-method-to-raise-propertychanged-events-without-specifying-the-pr"/>
        private Expression RemoveCast(Expression expression)
        {
            if (expression.NodeType == ExpressionType.Convert ||
                expression.NodeType == ExpressionType.ConvertChecked)
            {
                return ((UnaryExpression)expression).Operand;
            }
            return expression;
        }
        #endregion  // Raise PropertyChanged

        #region --- Events ---
        /// <summary>
        /// Raised when a public property of this object is set.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues...
            PropertyChangedEventHandler handler = PropertyChanged;
            // The handler is copied first, so a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }
        #endregion

        #region --- Disposal ---
        /// <summary>
        /// Called on application exit to dispose resources.
        /// </summary>
        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Determine what resources we hold, and release up their hold.
        /// </summary>
        protected virtual void OnDispose()
        {
        }
        #endregion

        #region Data Validation -- Notify user if data is value.
        public bool IsFullyValid
        {
            // The value is always derived from the error count. The setter's stored value is never
            // read back; setting only raises the change notification.
            get { return this._ValidationErrors.Count == 0; }
            set
            {
                this._IsFullyValid = value;
                // Notifies on every set, even when validity has not changed.
                this.RaiseChanged(() => this.IsFullyValid);
            }
        }

        /// <summary>
        /// An empty string means no object-level error; errors are reported per property through
        /// the indexer.
        /// </summary>
        public string Error => string.Empty;


        public void AddValidationError(string property, string error)
        {
            if (_ValidationErrors.ContainsKey(property))
            {
                // A newer error for the same property replaces the older one. Only
                // ClearValidationErrors removes entries.
                _ValidationErrors[property] = error;
            }
            else
            {
                _ValidationErrors.Add(property, error);
            }

            this.IsFullyValid = _ValidationErrors.Count == 0;
        }

        protected Dictionary<string, string> _ValidationErrors = new Dictionary<string, string>();


        /// <summary>
        /// Subclasses should override to determine if they are valid for data entry.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                // WPF calls this indexer for each bound property, so IsFullyValid notifies on
                // every lookup. An empty string means no error.
                this.IsFullyValid = this._ValidationErrors.Count == 0;

                if (_ValidationErrors.ContainsKey(columnName))
                {
                    return _ValidationErrors[columnName];
                }
                return string.Empty;
            }
        }

        public void ClearValidationErrors()
        {
            this._ValidationErrors.Clear();
            this.IsFullyValid = this._ValidationErrors.Count == 0;
        }

        #endregion
    }
}
