/*
 * Holds the email delivery configuration (client choice, server, credentials, recipient, SSL) as a
 * change-notifying model that keeps validation errors per field. Each string setter and the Port
 * setter validate the new value into _Errors before storing it and raising a change. The three Use
 * flags and EmailClient go through ClientChanged, which clears all three flags, sets the one for
 * the chosen client, decides whether a recipient is required and revalidates. ToArgMap and
 * FromArgMap convert the settings to and from the ArgMap sent in service calls, and Copy gives a
 * duplicate with its own password bytes.
 */
using Keysight.CommunicationsFabric.Protocol;
using System;
using System.Collections.Generic;
using System.Text;
using Keysight.BenchVue.Common.Resources;

namespace Keysight.BenchVue.Common.TypeSystem
{
    [Serializable()]
    public class EmailSettings : ModelBase
    {
        #region Member Variables

        // Email server Credentials
        string _Domain;
        string _Username;
        string _Server;
        string _Recipient;
        int _Port;
        /// <summary>
        /// Stored as given and never validated; Copy duplicates this array instead of sharing it.
        /// </summary>
        public byte[] EncryptedPassword;
        bool _UseOutlook;
        bool _UseNone;
        bool _UseCustom;
        bool _IsRecipientRequired;

        #endregion Member Variables


        #region Properties

        public string Domain
        {
            get { return _Domain; }
            // The setter validates whatever client is chosen, so a null or empty domain records an
            // error even under UseNone, until the next ValidateAll drops it.
            set { HandleDomainChanged(value); }
        }
        private void SetDomain(string newValue)
        {
            _Domain = newValue;
            RaiseChanged(() => Domain);
        }
        // with validity checking
        private void HandleDomainChanged(string newValue)
        {
            ValidateDomain(newValue);
            _Domain = newValue;
            RaiseChanged(() => Domain);
        }


        public string Username
        {
            get { return _Username; }
            set { HandleUsernameChanged(value); }
        }
        private void SetUsername(string newValue)
        {
            _Username = newValue;
            RaiseChanged(() => Username);
        }
        // with validity checking
        private void HandleUsernameChanged(string newValue)
        {
            ValidateUsername(newValue);
            _Username = newValue;
            RaiseChanged(() => Username);
        }

        public string Server
        {
            get { return _Server; }
            set { HandleServerChanged(value); }
        }
        private void SetServer(string newValue)
        {
            _Server = newValue;
            RaiseChanged(() => Server);
        }
        // with validity checking
        private void HandleServerChanged(string newValue)
        {
            ValidateServer(newValue);
            _Server = newValue;
            RaiseChanged(() => Server);
        }

        public string Recipient
        {
            get { return _Recipient; }
            set { HandleRecipientChanged(value); }
        }
        private void SetRecipient(string newValue)
        {
            _Recipient = newValue;
            RaiseChanged(() => Recipient);
        }
        // with validity checking
        private void HandleRecipientChanged(string newValue)
        {
            ValidateRecipient(newValue);
            _Recipient = newValue;
            RaiseChanged(() => Recipient);
        }

        public int Port
        {
            get { return _Port; }
            set { HandlePortChanged(value); }
        }
        private void SetPort(int newValue)
        {
            _Port = newValue;
            RaiseChanged(() => Port);
        }
        // with validity checking
        private void HandlePortChanged(int newValue)
        {
            ValidatePort(newValue);
            _Port = newValue;
            RaiseChanged(() => Port);
        }

        public bool UseOutlook
        {
            get { return _UseOutlook; }
            // Setting true hands over to ClientChanged, which resets all three flags and sets this
            // one again with a change notice. Setting false only stores the field, raising no
            // change and leaving _EmailClient and the other flags as they were.
            set { _UseOutlook = value; if (value) ClientChanged(EmailClients.Outlook); }
        }
        private void SetUseOutlook(bool newValue)
        {
            // Writes the field and raises a change without going through ClientChanged, so
            // ClientChanged can call it without recursing.
            _UseOutlook = newValue;
            RaiseChanged(() => UseOutlook);
        }

        public bool UseNone
        {
            get { return _UseNone; }
            set { _UseNone = value; if (value) ClientChanged(EmailClients.None); }
        }
        private void SetUseNone(bool newValue)
        {
            _UseNone = newValue;
            RaiseChanged(() => UseNone);
        }

        public bool UseCustom
        {
            get { return _UseCustom; }
            set { _UseCustom = value; if (value) ClientChanged(EmailClients.Custom); }
        }
        private void SetUseCustom(bool newValue)
        {
            _UseCustom = newValue;
            RaiseChanged(() => UseCustom);
        }

        public bool IsRecipientRequired
        {
            get { return _IsRecipientRequired; }
            set { _IsRecipientRequired = value; RaiseChanged(() => IsRecipientRequired); }
        }

        EmailClients _EmailClient;
        public EmailClients EmailClient
        {
            get { return _EmailClient; }
            set
            {
                // _EmailClient is stored first, then ClientChanged brings the flags in line; the
                // flag setters never write _EmailClient back.
                _EmailClient = value;
                ClientChanged(value);
            }
        }
        /// <summary>
        /// Clearing all three flags before setting one leaves at most one true. For example, with
        /// UseOutlook set, assigning UseCustom = true clears Outlook, sets Custom and keeps
        /// IsRecipientRequired true, then ValidateAll checks the five custom fields. An enum value
        /// outside the three cases leaves every flag false and IsRecipientRequired unchanged.
        /// </summary>
        private void ClientChanged(EmailClients newClient)
        {
            SetUseOutlook(false);
            SetUseCustom(false);
            SetUseNone(false);
            switch (newClient)
            {
                case EmailClients.None:
                    SetUseNone(true);
                    IsRecipientRequired = false;
                    break;
                case EmailClients.Outlook:
                    SetUseOutlook(true);
                    IsRecipientRequired = true;
                    break;
                case EmailClients.Custom:
                    SetUseCustom(true);
                    IsRecipientRequired = true;
                    break;
            }
            ValidateAll();
        }

        bool _SSLEnabled;
        public bool SSLEnabled
        {
            get { return _SSLEnabled; }
            set { _SSLEnabled = value; RaiseChanged(() => SSLEnabled); }
        }
        
        #endregion Properties


        #region Constructors

        // default constructor
        public EmailSettings()
        {

        }
        // full constructor
        public EmailSettings(bool outlook, string recipient, string d = null,
                             string u = null, string s = null, int p = 0, bool ssl = false, byte[] pw = null, bool useNone = false)
        {
            // Order matters. UseOutlook = true runs ClientChanged and ValidateAll before the other
            // fields are assigned, and each later setter validates its own value. UseNone comes
            // last, so useNone = true clears the Outlook flag and reruns ValidateAll, which clears
            // validation errors first and then skips the field checks.
            UseOutlook = outlook;
            Domain = d;
            Username = u;
            Server = s;
            Port = p;
            EncryptedPassword = pw;
            this.Recipient = recipient;
            SSLEnabled = ssl;
            UseNone = useNone;
        }
        
        #endregion Constructors


        public void FixSettings()
        {
            // Choosing none goes through the UseNone setter and therefore through ClientChanged,
            // which makes IsRecipientRequired false and revalidates.
            if (!UseNone && !UseCustom && !UseOutlook)
            {
                UseNone = true;
            }
        }

        /// <summary>
        /// Returns EmailSettings object with all member variables set to there default values
        /// </summary>
        public static EmailSettings BlankSettings()
        {
            // The initializer's UseNone = true runs after the constructor, so its ClientChanged
            // and ValidateAll replace the empty-field errors that the constructor's setters
            // recorded.
            return new EmailSettings(false, "") { UseNone = true };
        }

        public EmailSettings Copy()
        {
            // MemberwiseClone copies every field, so the shared array reference is cleared and
            // replaced by a new array of the same length. A null or empty password ends up as null
            // in the copy. For example, a 16-byte password gives the copy its own 16-byte array,
            // so changing one leaves the other intact.
            EmailSettings es = (EmailSettings)this.MemberwiseClone();
            es.EncryptedPassword = null;
            if (EncryptedPassword != null && EncryptedPassword.Length > 0)
            {
                es.EncryptedPassword = new byte[EncryptedPassword.Length];
                Array.Copy(EncryptedPassword, es.EncryptedPassword, EncryptedPassword.Length);
            }
            return es;
        }

        /// <summary>
        /// Validates all properties
        /// </summary>
        public void ValidateAll()
        {
            // Validation errors are cleared first, so only the active client's fields can fail.
            // Custom checks domain, port, recipient, server and username, the Outlook flag checks
            // only the recipient, and none checks nothing. UseCustom is tested before UseOutlook,
            // so if both flags were true only the custom rules apply.
            ClearValidationErrors();
            if (!UseNone)
            {
                if (UseCustom)
                {
                    ValidateDomain(Domain);

                    ValidatePort(Port);

                    ValidateRecipient(Recipient);

                    ValidateServer(Server);

                    ValidateUsername(Username);
                }
                else if (UseOutlook) // outlook
                {
                    ValidateRecipient(Recipient);
                }
            }
            OnPropertyChanged(String.Empty);
        }

        public bool IsValid()
        {
            // The result is recomputed from the current values, so it follows the chosen client
            // rather than errors left by earlier setters.
            ValidateAll();
            if (_Errors.Count > 0)
            {
                return false;
            }
            return true;
        }

        private bool ValidateDomain(string newValue)
        {
            // Errors are keyed by the property name. A null or empty value stores the localized
            // EmailSettingsFieldEmptyError text, a non-empty one removes any earlier entry, and
            // the result is true when no entry is left. Username, Server and Recipient below
            // follow the same pattern.
            string thisKey = this.PropertyName(() => Domain);
            if (string.IsNullOrEmpty(newValue))
            {
                _Errors[thisKey] = CommonStringProvider.Instance.AppStringProvider.GetString("EmailSettingsFieldEmptyError");
            }
            else if (_Errors.ContainsKey(thisKey))
            {
                _Errors.Remove(thisKey);
            }
            return !_Errors.ContainsKey(thisKey);
        }

        private bool ValidateUsername(string newValue)
        {
            string thisKey = this.PropertyName(() => Username);
            if (string.IsNullOrEmpty(newValue))
            {
                _Errors[thisKey] = CommonStringProvider.Instance.AppStringProvider.GetString("EmailSettingsFieldEmptyError");
            }
            else if (_Errors.ContainsKey(thisKey))
            {
                _Errors.Remove(thisKey);
            }
            return !_Errors.ContainsKey(thisKey);
        }

        private bool ValidateServer(string newValue)
        {
            string thisKey = this.PropertyName(() => Server);
            if (string.IsNullOrEmpty(newValue))
            {
                _Errors[thisKey] = CommonStringProvider.Instance.AppStringProvider.GetString("EmailSettingsFieldEmptyError");
            }
            else if (_Errors.ContainsKey(thisKey))
            {
                _Errors.Remove(thisKey);
            }
            return !_Errors.ContainsKey(thisKey);
        }

        private bool ValidateRecipient(string newValue)
        {
            string thisKey = this.PropertyName(() => Recipient);
            if (string.IsNullOrEmpty(newValue))
            {
                _Errors[thisKey] = CommonStringProvider.Instance.AppStringProvider.GetString("EmailSettingsFieldEmptyError");
            }
            else if (_Errors.ContainsKey(thisKey))
            {
                _Errors.Remove(thisKey);
            }
            return !_Errors.ContainsKey(thisKey);
        }

        private bool ValidatePort(int newValue)
        {
            string thisKey = this.PropertyName(() => Port);
            // Any value of 0 or less fails, so the default Port of 0 is invalid until it is set;
            // for example, 587 passes and removes an earlier port error.
            if (0 >= newValue)
            {
                _Errors[thisKey] = CommonStringProvider.Instance.AppStringProvider.GetString("EmailSettingsInvalidPort");
            }
            else if (_Errors.ContainsKey(thisKey))
            {
                _Errors.Remove(thisKey);
            }
            return !_Errors.ContainsKey(thisKey);
        }

        public bool ValidateMobileErrors()
        {
            // The error key is itself a localized string looked up by name. The entry is added
            // only if missing, and after that the key is always present, so the method returns
            // false.
            var thisKey = CommonStringProvider.Instance.AppStringProvider.GetString("MobilePasswordNotSetKey");
            var message = CommonStringProvider.Instance.AppStringProvider.GetString("MobilePasswordNotSetMsg");

            if (!_Errors.ContainsKey(thisKey))
            {
                _Errors[thisKey] = message;
            }

            return !_Errors.ContainsKey(thisKey);

        }
        public ArgMap ToArgMap()
        {
            var map = new ArgMap();

            // EmailClient is stored as its int value and IsRecipientRequired is left out;
            // FromArgMap reads back each key written here.
            map["Domain"] = Domain;
            map["Username"] = Username;
            map["Server"] = Server;
            map["Port"] = Port;
            map["EncryptedPassword"] = EncryptedPassword;
            map["UseOutlook"] = UseOutlook;
            map["UseNone"] = UseNone;
            map["UseCustom"] = UseCustom;
            map["EmailClient"] = (int)EmailClient;
            map["Recipient"] = Recipient;
            map["SSLEnabled"] = SSLEnabled;
            return map;
        }

        public static EmailSettings FromArgMap(ArgMap map)
        {
            string tmpDomain = map["Domain"] as string;
            string tmpUserName = map["Username"] as string;
            string tmpServer = map["Server"] as string;
            string tmpRecipient = map["Recipient"] as string;
            // Port, the three flags, SSLEnabled and EmailClient are unboxed with direct casts, so
            // an entry of another type makes the cast throw. The string and byte[] entries use as,
            // so a value of another type becomes null.
            int tmpPort = (int)map["Port"];
            byte[] tmpEncPassword = map["EncryptedPassword"] as byte[];
            bool tmpUOut = (bool)map["UseOutlook"];
            bool tmpUNone = (bool)map["UseNone"];
            bool tmpUCust = (bool)map["UseCustom"];
            bool tmpSSL = (bool)map["SSLEnabled"];
            EmailClients tmpClient = (EmailClients)(int)map["EmailClient"];

            // The constructor applies UseOutlook first. The initializer then sets UseNone and
            // UseCustom through their setters, where a true value reruns ClientChanged.
            // _EmailClient is written straight to the field, so no further ClientChanged runs.
            return new EmailSettings(tmpUOut, tmpRecipient, tmpDomain, tmpUserName, tmpServer, tmpPort, tmpSSL, tmpEncPassword)
            {
                UseNone = tmpUNone,
                UseCustom = tmpUCust,
                _EmailClient = tmpClient
            };
        }

    }
}
