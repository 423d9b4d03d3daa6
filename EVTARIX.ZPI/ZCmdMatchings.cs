using System.Collections.Generic;

namespace EVTARIX.ZCmdMatchings
{
	/// <summary>
	/// Maps a command id to the id of the response that answers it. ZPort.SendMsg(msg, timeout)
	/// waits for that response; a command with no entry is sent without waiting.
	/// </summary>
	public class Matchings
	{
		public Dictionary<ushort, ushort> CmdToRsp = new Dictionary<ushort, ushort>();
	}
}

namespace EVTARIX.ZCmdMatchings1
{
	using EVTARIX.ZPI1;

	public class Matchings : EVTARIX.ZCmdMatchings.Matchings
	{
		public Matchings()
		{
			CmdToRsp[(ushort)MESSAGE_ID.SYS_PING] = (ushort)MESSAGE_ID.SYS_PING_RESPONSE;
			CmdToRsp[(ushort)MESSAGE_ID.SYS_VERSION] = (ushort)MESSAGE_ID.SYS_VERSION_RESPONSE;
			CmdToRsp[(ushort)MESSAGE_ID.SYS_GET_DEVICE_INFO] = (ushort)MESSAGE_ID.SYS_GET_DEVICE_INFO_RESPONSE;
		}
	}
}

namespace EVTARIX.ZCmdMatchings2
{
	using EVTARIX.ZPI2;

	public class Matchings : EVTARIX.ZCmdMatchings.Matchings
	{
		public Matchings()
		{
			CmdToRsp[(ushort)MESSAGE_ID.SYS_PING] = (ushort)MESSAGE_ID.SYS_PING_RESPONSE;
			CmdToRsp[(ushort)MESSAGE_ID.SYS_VERSION] = (ushort)MESSAGE_ID.SYS_VERSION_RESPONSE;
			CmdToRsp[(ushort)MESSAGE_ID.UTIL_GET_DEVICE_INFO] = (ushort)MESSAGE_ID.UTIL_GET_DEVICE_INFO_RESPONSE;
		}
	}
}
