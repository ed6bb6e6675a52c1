/*
 * Carries the shell's skin name as an ArgMap and raises a static event when the host reports a
 * skin change. The change args nest a skin-info map under "Skin", and each FromArgMap reads the
 * keys its ToArgMap writes.
 */
using System;
using Keysight.CommunicationsFabric.Protocol;

namespace Keysight.BenchVue.Common.UI.Assets.Wsl
{
    /// <summary>The look the shell shows, sent to apps as a map.</summary>
    public class BenchVueSkinInfo
    {
        public string SkinName;

        public static BenchVueSkinInfo FromArgMap(ArgMap map)
        {
            return new BenchVueSkinInfo { SkinName = map.GetString("SkinName", null) };
        }

        public ArgMap ToArgMap()
        {
            return new ArgMap { ["SkinName"] = SkinName };
        }
    }

    public class BenchVueSkinChangedEventArgs : EventArgs
    {
        public BenchVueSkinInfo Skin;

        public static BenchVueSkinChangedEventArgs FromArgMap(ArgMap map)
        {
            return new BenchVueSkinChangedEventArgs { Skin = BenchVueSkinInfo.FromArgMap(map.GetArgMap("Skin")) };
        }

        public ArgMap ToArgMap()
        {
            // Skin must be set before this is called, since its ToArgMap is called directly.
            return new ArgMap { ["Skin"] = Skin.ToArgMap() };
        }
    }

    /// <summary>Passes a skin change the host sent on to the app's own views.</summary>
    public static class Bv_WslUtility
    {
        public static event EventHandler<BenchVueSkinChangedEventArgs> SkinChanged;

        public static void OnSkinChanged(BenchVueSkinChangedEventArgs args)
        {
            // The sender is null because the class is static; with no subscribers nothing runs.
            SkinChanged?.Invoke(null, args);
        }
    }
}
