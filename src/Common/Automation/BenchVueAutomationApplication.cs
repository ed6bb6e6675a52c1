/*
 * Models one application registered for automation: its ids, version, controlling instrument and
 * gRPC port, plus a flag for PathWave apps, with each setter raising a change notification.
 * Identity is the composite UniqueId, which drives Equals and GetHashCode, so two instances with
 * the same application and plugin ids compare equal. ToArgMap and the static FromArgMap convert to
 * and from an ArgMap. FromArgMap rebuilds the object through the constructor and the setters, then
 * derives IsPW from the application id instead of reading it from the map.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

using Keysight.BenchVue.Common.TypeSystem;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.Automation
{
    public class BenchVueAutomationApplication : ModelBase, IBenchVueAutomationApplication
    {
        private string _AppPluginId;
        private string _ApplicationId;
        private bool _isPW = false; 
        private string grpcServerPort;

        private Instrument _instrument = new Instrument();
        private System.Version _AppVersionNo = new System.Version();
        private System.Version _FlowVersionNumber = new Version(3,5);
        private bool _supportsSCPI = true;

        /// <summary>
        /// The version defaults to the entry assembly's version. When there is no entry assembly
        /// the calling assembly is used, and 1.0 only when neither is available. FromArgMap
        /// overwrites it afterwards.
        /// </summary>
        public BenchVueAutomationApplication()
        {
            Assembly thisAssem = Assembly.GetEntryAssembly();
            if (thisAssem == null)
            {
                thisAssem = Assembly.GetCallingAssembly(); // runTest code running under proxy/unit-test
            }
            if (thisAssem != null)
            {
                this.ApplicationVersion = thisAssem.GetName().Version;
            }
            else
            {
                this.ApplicationVersion = new Version(1, 0);
            }
        }

        [Obsolete("Instead of this use IBasicTFFeature::IsFeatureSupported")]
        public bool SupportsSCPI { get { return _supportsSCPI; } set { _supportsSCPI = value; } }

        /// <summary>
        /// App id + instrument Id. This provides an
        /// opportunity for same app id double instrument scenario. 
        /// AIE will have one app registered with 2 instruments. App will have one model.
        /// </summary>
        public string UniqueId
        {
            // The two ids are joined with "//", so the same application id paired with different
            // plugin ids gives distinct ids; for example "App1" and "Plug2" give "App1//Plug2".
            get { return this.ApplicationID + "//" + this.AppPluginID; }
        }

        /// <summary>
        /// The version of this application
        /// </summary>
        public System.Version ApplicationVersion
        {
            get { return _AppVersionNo; }
            set { _AppVersionNo = value; this.RaiseChanged(() => this.ApplicationVersion); }
        }

        /// <summary>
        ///             A unique Id for this application
        /// </summary>
        public string ApplicationID
        {
            get { return _ApplicationId; }
            set { _ApplicationId = value; this.RaiseChanged(() => this.ApplicationID); }
        }
        /// <summary>
        /// A unique Id for this plugin instance
        /// </summary>
        public string AppPluginID
        {
            get { return _AppPluginId; }
            set { _AppPluginId = value; this.RaiseChanged(() => this.AppPluginID); }
        }
        /// <summary>
        /// The Instrument controlling this application
        /// </summary>
        public Instrument Instrument
        {
            get { return _instrument; }
            set { _instrument = value; this.RaiseChanged(() => this.Instrument); }
        }
        
        /// <summary>
        /// The grpc server  port name of this application
        /// </summary>
        public string GrpcServerPort
        {
            get { return grpcServerPort; }
            set { grpcServerPort = value; this.RaiseChanged(() => this.GrpcServerPort); }
        }
        public bool IsPW
        {
            get { return _isPW; }
            set { _isPW = value; this.RaiseChanged(() => this.IsPW); }
        }

        /// <summary>
        /// Two applications are equal when string.Compare reports their UniqueId values equal; any
        /// other object type falls back to base.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            // prevent not-null empty

            if (string.IsNullOrEmpty(this.UniqueId))
            {
                return base.Equals(obj);
            }
            else if (obj is BenchVueAutomationApplication)
            {
                bool ret = false;
                BenchVueAutomationApplication app = (BenchVueAutomationApplication)obj;

                if (string.Compare(this.UniqueId, app.UniqueId) == 0)
                {
                    ret = true;
                }

                return ret;
            }
            else
            {
                return base.Equals(obj);
            }
        }
        /// <summary>
        /// Hashes the same UniqueId that Equals compares, which keeps hash-based collections
        /// consistent with equality.
        /// </summary>
        public override int GetHashCode()
        {
            // prevent not-null empty
            if (string.IsNullOrEmpty(this.UniqueId))
            {
                return base.GetHashCode();
            }
            return this.UniqueId.GetHashCode();
        }

        #region Serialization
        /// <summary>
        /// The instrument goes through its own ToArgArray and the version through ToString, so
        /// FromArgMap can rebuild both; IsPW is not written.
        /// </summary>
        public virtual ArgMap ToArgMap()
        {
            ArgMap map = new ArgMap()
            {
                ["AppPluginID"] = this.AppPluginID,
                ["ApplicationID"] = this.ApplicationID,
                ["Instrument"] = this.Instrument.ToArgArray(),
                ["ApplicationVersion"] = this.ApplicationVersion.ToString(),
                ["SupportsSCPI"] = this.SupportsSCPI,
                ["GrpcServerPort"] = this.GrpcServerPort,
            };

            return map;
        }
        public static BenchVueAutomationApplication FromArgMap(ArgMap map)
        {

            BenchVueAutomationApplication obj = new BenchVueAutomationApplication();
            obj.AppPluginID = map.GetString("AppPluginID");
            obj.ApplicationID = map.GetString("ApplicationID");
            // The Instrument entry is cast directly, so a map without it, or with another type
            // under that key, fails here.
            obj.Instrument = Instrument.FromArgArray((ArgMap)map["Instrument"]);
            obj.ApplicationVersion = new Version(map.GetString("ApplicationVersion"));
            obj.GrpcServerPort = map.GetString("GrpcServerPort");
            if (!String.IsNullOrEmpty(obj.ApplicationID))
            {
                // Lowercasing makes the match case-insensitive: an id such as "MyPathWaveApp" sets
                // IsPW to true, while a null or empty id leaves it false.
                if (obj.ApplicationID.ToLower().Contains("pathwave"))
                {
                    obj.IsPW = true;
                }
            }
            obj.SupportsSCPI = map.GetBool("SupportsSCPI");
            return obj;
        }
        #endregion
    }
}
