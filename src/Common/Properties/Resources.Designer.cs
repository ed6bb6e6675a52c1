namespace Keysight.BenchVue.Common.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Keysight.BenchVue.Common.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static byte[] Arrow
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Arrow", resourceCulture);
            }
        }

        internal static byte[] Ellipse
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Ellipse", resourceCulture);
            }
        }

        internal static byte[] Line
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Line", resourceCulture);
            }
        }

        internal static byte[] Pencil
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Pencil", resourceCulture);
            }
        }

        internal static byte[] PolyHandle
        {
            get
            {
                return (byte[])ResourceManager.GetObject("PolyHandle", resourceCulture);
            }
        }

        internal static byte[] Rectangle
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Rectangle", resourceCulture);
            }
        }

        internal static byte[] Text
        {
            get
            {
                return (byte[])ResourceManager.GetObject("Text", resourceCulture);
            }
        }
    }
}
