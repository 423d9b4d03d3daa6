using System;

namespace EVTARIX.ZPI2
{
	/// <summary>
	/// ZPI messages in the version 2 (MT) frame format (FE len cmd0 cmd1 payload FCS, low byte
	/// first). An id is (type | subsystem) &lt;&lt; 8 | command: SREQ 0x20, AREQ 0x40, SRSP 0x60;
	/// subsystem SYS 1, UTIL 7, APP 9. The class rules are those of EVTARIX.ZPI1.
	/// </summary>
	public enum MESSAGE_ID : ushort
	{
		SYS_PING = 0x2101,
		SYS_VERSION = 0x2102,
		UTIL_GET_DEVICE_INFO = 0x2700,
		APP_MSG = 0x2900,
		SYS_RESET = 0x4100,
		SYS_RESET_IND = 0x4180,
		SYS_PING_RESPONSE = 0x6101,
		SYS_VERSION_RESPONSE = 0x6102,
		SYS_OSAL_NV_WRITE_RESPONSE = 0x6109,
		UTIL_GET_DEVICE_INFO_RESPONSE = 0x6700
	}

	public class SYS_RESET_IND
	{
		public byte Reason;
		public byte TransportRev;
		public byte ProductId;
		public byte MajorRel;
		public byte MinorRel;
		public byte HwRev;
	}

	public class SYS_PING
	{
	}

	public class SYS_PING_RESPONSE
	{
		/// <summary>
		/// Bit 0x1000 means the device supports ZOAD.
		/// </summary>
		public ushort Capabilities;
	}

	public class SYS_VERSION
	{
	}

	public class SYS_VERSION_RESPONSE
	{
		public byte TransportRev;
		public byte Product;
		public byte MajorRel;
		public byte MinorRel;
		public byte HwRev;
	}

	public class UTIL_GET_DEVICE_INFO
	{
	}

	public class UTIL_GET_DEVICE_INFO_RESPONSE
	{
		[Flags]
		public enum DEVICE_TYPE : byte
		{
			COORDINATOR = 0x01,
			ROUTER = 0x02,
			END_DEVICE = 0x04
		}

		public enum DEVICE_STATE : byte
		{
			DEV_HOLD = 0,
			DEV_INIT,
			DEV_NWK_DISC,
			DEV_NWK_JOINING,
			DEV_NWK_REJOIN,
			DEV_END_DEVICE_UNAUTH,
			DEV_END_DEVICE,
			DEV_ROUTER,
			DEV_COORD_STARTING,
			DEV_ZB_COORD,
			DEV_NWK_ORPHAN
		}

		public byte Status;
		public ulong IEEEAddr;
		public ushort ShortAddress;
		public DEVICE_TYPE DeviceType;
		public DEVICE_STATE DeviceState;
		public byte NumAssocDevices;
		public ushort[] AssocDevicesList = new ushort[255];
	}

	public class SYS_OSAL_NV_WRITE_RESPONSE
	{
		public byte Status;
	}

	/// <summary>
	/// Application message; the layout is that of EVTARIX.ZPI1.SYS_APP_MSG.
	/// </summary>
	public class APP_MSG
	{
		public enum OAD_REQ_MESSAGE_ID : byte
		{
		}

		public enum LOC_REQ_MESSAGE_ID : ushort
		{
		}

		public byte AppEndpoint;
		public ushort DestAddress;
		public byte DestEndpoint;
		public ushort ClusterID;
		public byte MsgLen;
		public object Message;
	}
}
