/*
 * NetBIOS interop used by DeviceProxyServiceImpl.GetMACAddress: the Netbios call of netapi32.dll
 * and the structures it fills, in their Windows (64-bit) layout.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.HPLM
{
    public static class Constants
    {
        /// <summary>
        /// The caller sets ncb_command and, for commands that return data, points ncb_buffer and
        /// ncb_length at unmanaged memory for the call to fill. The byte returned is the command's
        /// completion code, which also goes to ncb_retcode.
        /// </summary>
        [DllImport("netapi32.dll")]
        public static extern byte Netbios(ref _NCB pncb);
    }

    /// <summary>
    /// Sequential layout with default packing makes the marshaller add the same padding as the
    /// native structure, so each IntPtr lands on its natural boundary.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _NCB
    {
        public byte ncb_command;
        public byte ncb_retcode;
        public byte ncb_lsn;
        public byte ncb_num;
        public IntPtr ncb_buffer;
        public UInt16 ncb_length;
        /// <summary>
        /// Each name array is marshalled inline as exactly 16 bytes, the size of a NetBIOS name.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ncb_callname;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ncb_name;
        public byte ncb_rto;
        public byte ncb_sto;
        public IntPtr ncb_post;
        public byte ncb_lana_num;
        public byte ncb_cmd_cplt;
        /// <summary>
        /// The native structure has 18 reserved bytes under 64-bit Windows and 10 under 32-bit, so
        /// this layout matches only the 64-bit form.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] ncb_reserve;
        public IntPtr ncb_event;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _LANA_ENUM
    {
        /// <summary>
        /// This is the number of valid entries at the start of lana.
        /// </summary>
        public byte length;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] lana;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct _ADAPTER_STATUS
    {
        /// <summary>
        /// These are the adapter's six-byte hardware (MAC) address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] adapter_address;
        public byte rev_major;
        public byte reserved0;
        public byte adapter_type;
        public byte rev_minor;
        public UInt16 duration;
        public UInt16 frmr_recv;
        public UInt16 frmr_xmit;
        public UInt16 iframe_recv_err;
        public UInt16 xmit_aborts;
        public UInt32 xmit_success;
        public UInt32 recv_success;
        public UInt16 iframe_xmit_err;
        public UInt16 recv_buff_unavail;
        public UInt16 t1_timeouts;
        public UInt16 ti_timeouts;
        public UInt32 reserved1;
        public UInt16 free_ncbs;
        public UInt16 max_cfg_ncbs;
        public UInt16 max_ncbs;
        public UInt16 xmit_buf_unavail;
        public UInt16 max_dgram_size;
        public UInt16 pending_sess;
        public UInt16 max_cfg_sess;
        public UInt16 max_sess;
        public UInt16 max_sess_pkt_size;
        /// <summary>
        /// This is the number of name entries filled in after the status block.
        /// </summary>
        public UInt16 name_count;
    }

    /// <summary>
    /// Adapter status followed by its 30 NAME_BUFFER entries (16-byte name, number, flags).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ASTAT
    {
        public _ADAPTER_STATUS adapt;
        /// <summary>
        /// The names are kept as raw bytes of 18 each, so entry i starts at offset i*18; for
        /// example, the third entry starts at 36.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30 * 18)]
        public byte[] NameBuff;
    }
}
