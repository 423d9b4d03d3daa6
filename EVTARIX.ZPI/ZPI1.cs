using System;

namespace EVTARIX.ZPI1
{
	/// <summary>
	/// ZPI messages in the version 1 frame format (02 cmdHi cmdLo len payload FCS, high byte
	/// first). A message class has the name of its MESSAGE_ID member and a public parameterless
	/// constructor; its public fields, in declaration order, are the payload. Readonly fields are
	/// not sent. A byte[] or ushort[] of 255 elements is variable length: its count is the byte
	/// field before it, or the rest of the packet.
	/// </summary>
	public enum MESSAGE_ID : ushort
	{
		SYS_RESET = 0x0001,
		SYS_PING = 0x0007,
		SYS_VERSION = 0x0008,
		SYS_GET_DEVICE_INFO = 0x0014,
		SYS_APP_MSG = 0x0018,
		SYS_RESET_IND = 0x1001,
		SYS_OSAL_NV_WRITE_RESPONSE = 0x1003,
		SYS_PING_RESPONSE = 0x1007,
		SYS_VERSION_RESPONSE = 0x1008,
		SYS_GET_DEVICE_INFO_RESPONSE = 0x1014,
		SYS_APP_MSG_RESPONSE = 0x1018,
		ZAPP_STATUSQ_IND = 0x1019
	}

	public class SYS_RESET
	{
		public enum RESET_TYPE : byte
		{
			HARD = 0,
			SOFT = 1
		}

		public RESET_TYPE Type;

		public SYS_RESET()
		{
		}

		public SYS_RESET(RESET_TYPE type)
		{
			Type = type;
		}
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
		/// <summary>
		/// ASCII text to the end of the packet, e.g. "ZStack 2.6.1-ZP" ("-ZP" marks a dongle).
		/// </summary>
		public byte[] Version = new byte[255];
	}

	public class SYS_GET_DEVICE_INFO
	{
	}

	public class SYS_GET_DEVICE_INFO_RESPONSE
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
	/// Application message. MsgQueue writes the endpoint at byte 0, the cluster id at bytes 4-5
	/// and the body length at byte 6; Message is a byte[] or an object of a class nested in this
	/// one and named after an OAD_REQ_MESSAGE_ID or LOC_REQ_MESSAGE_ID member.
	/// </summary>
	public class SYS_APP_MSG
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

	/// <summary>
	/// Application message from the device. The source endpoint (0xC8 OAD, 0xCB location) picks
	/// the nested class of Message.
	/// </summary>
	public class SYS_APP_MSG_RESPONSE
	{
		public enum OAD_RSP_MESSAGE_ID : byte
		{
			ZLMSGID_STATUSQ_RESPONSE = 0x01
		}

		public enum LOC_RSP_MESSAGE_ID : ushort
		{
		}

		public class ZLMSGID_STATUSQ_RESPONSE
		{
			public byte zlsqR_protocolVer;
		}

		public byte SrcEndpoint;
		public ushort SrcAddress;
		public byte DestEndpoint;
		public ushort ClusterID;
		public byte MsgLen;
		public object Message;
	}

	/// <summary>
	/// Status answer of the OAD application; ZPort reads its protocol version.
	/// </summary>
	public class ZAPP_STATUSQ_IND : SYS_APP_MSG_RESPONSE
	{
	}
}
