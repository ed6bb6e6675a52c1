/*
 * Declares COM interop types for a VISA-style instrument I/O library: enums for GPIB remote-enable
 * modes and I/O protocols, session interfaces that expose ControlREN, and a resource manager whose
 * Open returns an IVisaSession. Only IUsb and IResourceManager3 carry ComImport and GUID
 * attributes.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
/// GUID:			DB8CBF00-D6D3-11d4-AA51-00A024EE30BD
namespace Ivi.Visa.Interop
{
    [TypeIdentifier("db8cbf00-d6d3-11d4-aa51-00a024ee30bd", "Ivi.Visa.Interop.RENControlConst")]
    public enum RENControlConst
    {
        /// <summary>
        /// Members take implicit values in declaration order, from 0 here to 6 for GPIB_REN_GTL, so
        /// reordering them changes the numbers passed to ControlREN.
        /// </summary>
        GPIB_REN_DEASSERT,
        GPIB_REN_ASSERT,
        GPIB_REN_GTL_AND_DEASSERT,
        GPIB_REN_ASSERT_AND_ADDRESS,
        GPIB_REN_LLO,
        GPIB_REN_ADDRESS_AND_LLO,
        GPIB_REN_GTL
    }

    [ComImport, Guid("DB8CBF24-D6D3-11D4-AA51-00A024EE30BD"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IUsb : IVisaSession
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		void ControlREN([In] RENControlConst mode);
	}

    public interface IGpib : IVisaSession
    {
        void ControlREN(RENControlConst mode);
    }

    public interface IHislipInstr : IVisaSession
    {
        void ControlREN(RENControlConst mode);
    }

    [ComImport, Guid("DB8CBF20-D6D3-11D4-AA51-00A024EE30BD"), TypeIdentifier, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IResourceManager3 : IResourceManager
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IVisaSession Open([In][MarshalAs(UnmanagedType.BStr)] string ResourceName, [In] AccessMode mode = AccessMode.NO_LOCK, [In] int openTimeout = 2000, [In][MarshalAs(UnmanagedType.BStr)] string OptionString = "");
    }

    [TypeIdentifier("db8cbf00-d6d3-11d4-aa51-00a024ee30bd", "Ivi.Visa.Interop.IOProtocol")]
	public enum IOProtocol
	{
		PROT_NORMAL = 1,
		/// <summary>
		/// The values count up from PROT_NORMAL = 1, so PROT_FDC is 2 and PROT_USBTMC_VENDOR is 5.
		/// </summary>
		PROT_FDC,
		PROT_HS488,
		PROT_4882_STRS,
		PROT_USBTMC_VENDOR
	}
}
