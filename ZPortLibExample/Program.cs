using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using EVTARIX.ZPortLib;

namespace ZPortLibExample
{
	/// <summary>
	/// Example for EVTARIX.ZPortLib. Scans the given connections (a serial port name or host:port;
	/// with none, auto-scans every serial port), lists each ZPort found, traces its traffic to an
	/// HTML file, pings it with and without waiting, sends a command that has no matching response,
	/// resets it (--reset) and prints each message it receives for --wait seconds or until it stops
	/// answering the heartbeat.
	/// Usage: ZPortLibExample [--trace FILE] [--reset] [--wait S] [CONNECTION...]
	/// </summary>
	class Program
	{
		static readonly ManualResetEvent found = new ManualResetEvent(false);
		static readonly ManualResetEvent noRsp = new ManualResetEvent(false);

		static int Main(string[] args)
		{
			string trace = "zport-trace.html";
			bool reset = false;
			int wait = 5;
			List<PortSettings> scanList = new List<PortSettings>();
			List<string> hosts = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--trace") trace = args[++i];
				else if (args[i] == "--reset") reset = true;
				else if (args[i] == "--wait") wait = int.Parse(args[++i]);
				else if (args[i].IndexOf(':') >= 0) hosts.Add(args[i]);
				else scanList.Add(new PortSettings(args[i], true));
			}

			Controller ctl = Controller.Instance;
			Controller.AddOnNewZPortFound(delegate(ZPort zp) { found.Set(); });
			if (scanList.Count == 0 && hosts.Count == 0)
			{
				Console.WriteLine("Auto-scanning " + string.Join(" ", ctl.COMPortList));
				ctl.StartAutoScan();
				found.WaitOne(30000);
				ctl.StopAutoScan();
			}
			else if (scanList.Count > 0)
			{
				ctl.ManualScan(scanList.ToArray());
			}
			foreach (string host in hosts)
			{
				Console.WriteLine("AddNetworkZPort({0}): {1}", host, ctl.AddNetworkZPort(host) != null ? "connected" : "no device");
			}
			if (ctl.ZPortList.Length == 0)
			{
				Console.WriteLine("No ZPort found");
				ctl.Dispose();
				return 1;
			}

			foreach (ZPort zp in ctl.ZPortList)
			{
				Console.WriteLine("ZPort {0}: ID 0x{1:X16}, network address 0x{2:X4}, {3}, {4}, version {5}, capabilities 0x{6:X4}, {7}",
					zp.Name, zp.ID, zp.NetworkAddress, zp.DeviceType, zp.DeviceState, zp.StackVersion, zp.Capabilities, zp.SpiVersion);
				zp.TraceOn(trace, true);
				zp.AddOnMsgAvail(delegate(ZPort sender, MsgAvailEventArgs e)
				{
					Console.WriteLine("  RX {0}: {1}{2}", sender.Name,
						sender.SpiVersion == ZPort.SpiFormatVersion.SPI_VER1 ? e.ID1.ToString() : e.ID2.ToString(), Fields(e.Message));
				});
				zp.AddOnNoRsp(delegate(ZPort sender)
				{
					Console.WriteLine("  {0} stopped answering the heartbeat", sender.Name);
					noRsp.Set();
				});

				ZPort.Response rsp = zp.SendMsg(new EVTARIX.ZPI1.SYS_PING(), 2000);
				Console.WriteLine("  SendMsg(SYS_PING, 2000): {0}, {1}{2}", rsp.ErrorCode,
					rsp.ResponseObject == null ? "no response" : rsp.ResponseObject.GetType().Name, Fields(rsp.ResponseObject));
				Console.WriteLine("  SendMsg(SYS_PING): {0}", zp.SendMsg(new EVTARIX.ZPI1.SYS_PING()));
				if (reset)
				{
					rsp = zp.SendMsg(new EVTARIX.ZPI1.SYS_RESET(EVTARIX.ZPI1.SYS_RESET.RESET_TYPE.HARD), 1000);
					Console.WriteLine("  SendMsg(SYS_RESET HARD, 1000): {0}", rsp.ErrorCode);
					Thread.Sleep(500);
					Console.WriteLine("  Reset(): {0}", zp.Reset());
				}
			}

			noRsp.WaitOne(wait * 1000);
			foreach (ZPort zp in ctl.ZPortList)
			{
				zp.TraceOff();
			}
			Console.WriteLine("Trace written to " + trace);
			ctl.Dispose();
			return 0;
		}

		static string Fields(object msg)
		{
			string s = "";
			if (msg != null)
			{
				foreach (FieldInfo f in msg.GetType().GetFields())
				{
					object v = f.GetValue(msg);
					s += " " + f.Name + "=" + (v is byte[] ? BitConverter.ToString((byte[])v) : v is ushort[] ? ((ushort[])v).Length + " items" : Convert.ToString(v));
				}
			}
			return s;
		}
	}
}
