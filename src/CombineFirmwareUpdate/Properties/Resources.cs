using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace CombineFirmwareUpdate.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager resourceManager = new ResourceManager("CombineFirmwareUpdate.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = resourceManager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return resourceCulture;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                resourceCulture = value;
            }
        }

        internal static Bitmap Device
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                object obj = ResourceManager.GetObject("Device", resourceCulture);
                return (Bitmap)obj;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Bitmap HgBgImage()
        {
            object obj = ResourceManager.GetObject("HG-BG", resourceCulture);
            return (Bitmap)obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Bitmap HgBg1Image()
        {
            object obj = ResourceManager.GetObject("HG-BG1", resourceCulture);
            return (Bitmap)obj;
        }
    }
}
