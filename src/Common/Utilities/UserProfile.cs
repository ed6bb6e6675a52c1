/*
 * Bindable profile record with five string properties. Each setter stores its backing field and
 * then calls the base class's RaiseChanged with a lambda naming that same property.
 */
using Keysight.BenchVue.Common.TypeSystem;

namespace Keysight.BenchVue.Common.Utilities
{
    public class UserProfile : ViewModelBase
    {
        private string _EmailAddress;
        private string _FirstName;
        private string _LastName;
        private string _Company;
        private string _Country;

        public string email
        {
            get { return _EmailAddress; }
            // There is no equality check, so assigning the current value still raises the
            // notification. The same holds for every setter below.
            set
            {
                this._EmailAddress = value;
                RaiseChanged(() => email);
            }
        }
        public string first_name
        {
            get { return _FirstName; }
            set
            {
                this._FirstName = value;
                RaiseChanged(() => first_name);
            }
        }
        public string last_name
        {
            get { return _LastName; }
            set
            {
                this._LastName = value;
                RaiseChanged(() => last_name);
            }
        }
        public string company
        {
            get { return _Company; }
            set
            {
                this._Company = value;
                RaiseChanged(() => company);
            }
        }
        public string country
        {
            get { return _Country; }
            set
            {
                this._Country = value;
                RaiseChanged(() => country);
            }
        }
    }
}
