/*
 * Enumerates instrument-side choices: channel numbers, connection progress, IO interface kinds and
 * their prefix text, IO library vendors, detailed IO transport types, and the verification state
 * of an instrument entry.
 */
using System.ComponentModel;

namespace Keysight.BenchVue.Common.TypeSystem
{
    public enum ChannelID
    {
        /// <summary>
        /// Channel1 is value 0, not 1, so a one-based channel number maps to the member one below
        /// it, e.g. 3 casts to Channel4.
        /// </summary>
        Channel1,
        Channel2,
        Channel3,
        Channel4,
    }

    public enum ConnectionStates
    {
        Connecting,
        Connected,
        Disconnected,
    }

    public enum IOInterfaceType
    {
        /// <summary>
        /// Descriptions give the interface prefix text; eLAN's is "TCPIP", not "LAN", so code that
        /// reads the Description gets "TCPIP".
        /// </summary>
        [Description("GPIB")]
        eGPIB,
        [Description("ASRL")]
        eASRL,
        [Description("TCPIP")]
        eLAN,
        [Description("USB")]
        eUSB,
    }

    public enum IOLibraryVendor
    {
        Keysight,
        NI,
        Other,
        None,
    }

    public enum IOType
    {
        USB,
        GPIB,
        TCPIP_VXI_11,
        TCPIP_HiSlip,
        ASRL,
        PXI,
        VXI,
        TCPIP_Socket,
        Unknown,
        GPIBVXI,
        RSIB,
        Software,
    }

    public enum InstrumentState
    {
        Verified,
        Failed,
        New,
        Unknown,
        Disabled,
        Warning,
    }
}
