/*
 * Converts request objects into SPI byte frames and received frames back into response objects for
 * one named port, using reflection over the public fields of message types in the separately
 * loaded ZPI assembly. On send, SendCommand derives the command ID from the request's type name,
 * MakePayloadBfr walks the fields in GetFields order and appends their encoded bytes, and
 * outBuffer frames them for the transport manager. On receive, OnDataAvail splits raw data into
 * packets with inBuffer, ProcessPacket1 or ProcessPacket2 creates the response type named by the
 * message ID, and PopulateRspObj fills its fields before MsgAvail subscribers are raised. mtVer
 * selects both the enum sets and the byte order, and it is set either through MtVer or when
 * inBuffer reports a detected format. StartQueue opens the connection and StopQueue closes it.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using EVTARIX.ZPI1;
using EVTARIX.ZPI2;

namespace EVTARIX.ZPortLib
{
    internal class MsgQueue
    {
        // ZPI namespace info
        private const string CLASS_PREFIX1 = "EVTARIX.ZPI1.";
        /// <summary>
        /// Both prefixes are the namespace part stripped from request type names when deriving
        /// command IDs, and prepended to enum member names when locating response types.
        /// </summary>
        private const string CLASS_PREFIX2 = "EVTARIX.ZPI2.";
        private const string ZPI_VER = "1.0.1.0";    // ZPI lib version
        /// <summary>
        /// Static, so every MsgQueue instance shares the assembly loaded most recently by
        /// InitMsgQueue; all response and nested message types are looked up and created through
        /// it.
        /// </summary>
        private static Assembly assembly;
        /// <summary>
        /// Written into the cluster ID bytes of an APP_MSG frame when the nested message goes to
        /// the OAD endpoint; since it is nonzero, AddObject patches those bytes for every OAD
        /// message.
        /// </summary>
        private static ushort OAD_CLUSTERID = 1;
        /// <summary>
        /// Byte positions inside an APP_MSG payload as AddObject uses them: endpoint at 0, cluster
        /// ID at 4 and 5 (low byte first) and the nested message length at 6.
        /// </summary>
        private const int SYS_APP_ENDPOINT_INDEX = 0;
        private const int SPI_HEADER_LEN = 3;
        private const int SYS_APP_CLUSTER_INDEX = 4;
        private const int SYS_APP_LEN_INDEX = 6;
        private const int OAD_LEN_INDEX = 1;
        private const int OAD_VER_UNDEFINED = -1;
        private const int OAD_VER_LATEST = 1;
        /// <summary>
        /// Endpoint values that AddSysAppMsg compares against the first payload byte when sending,
        /// and GetObject against the captured source endpoint when receiving, to choose the nested
        /// message codec.
        /// </summary>
        private const byte ENDPOINT_OAD = 0xC8;
        private const byte ENDPOINT_LOCATION_DONGLE = 0xCB;    //when application sends data to location dongle, it will be encapsulated in this endpoint

        // Variable length packets have length set to 255 per SPI document
        public const int VARIABLE_FIELD_LENGTH = 255;

        // Incoming message event info
        public delegate void MsgAvailEventHandler(MsgAvailEventArgs e);
        /// <summary>
        /// Raised synchronously on the thread that delivers the raw data; a handler exception is
        /// not caught here and propagates into OnDataAvail, which reports it as an unsupported
        /// message.
        /// </summary>
        private event MsgAvailEventHandler OnMsgAvailHandler;
        /// <summary>
        /// A non-null handler is added to the existing subscribers; passing null removes all of
        /// them at once.
        /// </summary>
        internal void AddOnMsgAvail(MsgAvailEventHandler handler)
        {
            if (handler != null)
            {
                OnMsgAvailHandler += handler;
            }
            else
            {
                OnMsgAvailHandler = null;
            }
        }

        // Queue error event info
        public delegate void MsgQueueErrorEventHandler(ErrorEventArgs e);
        private event MsgQueueErrorEventHandler OnMsgQueueErrorHandler;
        /// <summary>
        /// Same subscription rule as AddOnMsgAvail: null clears every error subscriber.
        /// </summary>
        internal void AddOnMsgQueueError(MsgQueueErrorEventHandler handler)
        {
            if (handler != null)
            {
                OnMsgQueueErrorHandler += handler;
            }
            else
            {
                OnMsgQueueErrorHandler = null;
            }
        }

        // Port management
        private TransportManager transportManager;
        /// <summary>
        /// inBuffer splits received bytes into packets and raises the format-found event; outBuffer
        /// frames outgoing payloads.
        /// </summary>
        private SPIBuffer inBuffer;
        private SPIBuffer outBuffer;
        private bool started = false;
        private string associatedPort;

        // OAD protocol version.  Default to OAD_VER_UNDEFINE to allow future OAD versions to be defined.
        private int oadProVer = OAD_VER_UNDEFINED;
        /// <summary>
        /// Chooses which MESSAGE_ID enum set and which packet layout are used in both directions,
        /// and whether multi-byte fields are byte-swapped.
        /// </summary>
        private ZPort.SpiFormatVersion mtVer;

        /// <summary>
        /// Serial ports use the PortInstance transport manager and push the given settings into it
        /// under the port name; other connections use SocketInstance. Either way, handlers are
        /// registered and buffers built by InitMsgQueue before the constructor returns.
        /// </summary>
        public MsgQueue(PortSettings ps)
        {
			associatedPort = ps.Name;
			if (ps.IsSerialConnection)
			{
				transportManager = TransportManager.PortInstance;
				((PortManager)transportManager).ModifySettings(ps.Name, ps);

			}
			else
			{
				transportManager = TransportManager.SocketInstance;
			}
			InitMsgQueue();
		} 

        /// <summary>
        /// Write-only; settings for non-serial connections are ignored, and the PortManager cast
        /// requires that this queue was built for a serial port.
        /// </summary>
        internal PortSettings ComPortSettings
        {
            set
            {
				if (value.IsSerialConnection)
				{
					((PortManager)(transportManager)).ModifySettings(value.Name, value);
				}
			}
        }
			
		/// <summary>
		/// Registers this queue's receive and error callbacks with the transport manager under its
		/// port name, so data for other ports is routed elsewhere; OnDataAvail also checks the
		/// name.
		/// </summary>
		private void InitMsgQueue()
		{

			transportManager.AddOnRxDataAvail(associatedPort, OnDataAvail);
			transportManager.AddOnConnectionError(associatedPort, OnMsgQueueError);
	
			// Setup message buffers
			inBuffer = new SPIBuffer();
			// Format detection on the inbound buffer flows back through
			// inBuffer_OnFmtFoundHandler, which updates mtVer and both buffers.
			inBuffer.OnFmtFoundHandler +=new SPIBuffer.FmtFoundEventHandler(inBuffer_OnFmtFoundHandler);
			outBuffer = new SPIBuffer();
			oadProVer = OAD_VER_UNDEFINED;  //default to undefined
			// Loaded by display name with a fixed version; a load failure throws out of the
			// constructor.
			assembly = Assembly.Load("EVTARIX.ZPI, Version=" + ZPI_VER);       // ZPI lib
		}

        // Parse an enum value by string
        private ushort ParseEnum(Type enumType, string val)
        {
            // Resolves the named member through reflection rather than Enum.Parse, so the match is
            // case-sensitive.
            FieldInfo parseVal = enumType.GetField(val);
            if (parseVal == null)
            {
                OnMsgQueueError(new ErrorEventArgs(new Exception("Invalid enum field " + enumType.ToString())));
            }
            return Convert.ToUInt16(parseVal.GetValue(null));
        }

        // Format message id from the request class name
        // use reflection to format string and get value
        public ushort GetCmdID1(object idObj)
        {
            // The command ID is the request's type name with the namespace prefix removed, parsed
            // case-insensitively against MESSAGE_ID. For example, "EVTARIX.ZPI1.X" becomes "X". A
            // name with no matching enum member throws, and SendCommand turns that into
            // INVALID_CMD_ID.
            string temp = idObj.ToString().Remove(0, CLASS_PREFIX1.Length);
            return (ushort)(EVTARIX.ZPI1.MESSAGE_ID)Enum.Parse(typeof(EVTARIX.ZPI1.MESSAGE_ID), temp, true);
        }
        /// <summary>
        /// Same derivation as GetCmdID1, but against the ZPI2 namespace prefix and MESSAGE_ID set.
        /// </summary>
        public ushort GetCmdID2(object idObj)
        {
            string temp = idObj.ToString().Remove(0, CLASS_PREFIX2.Length);
            return (ushort)(EVTARIX.ZPI2.MESSAGE_ID)Enum.Parse(typeof(EVTARIX.ZPI2.MESSAGE_ID), temp, true);
        }
			
        // Create message payload and pass to send buffer for content formatting based on spec
        public ZPort.SEND_ERROR_CODE SendCommand(object reqObj)
        {
            ArrayList tmpObjBfr = new ArrayList();
            ushort cmdID;
            try
            {
				// Any exception from the type-name parse, such as a name that is not a MESSAGE_ID
				// member or is shorter than the prefix, becomes INVALID_CMD_ID before any bytes
				// are built.
				if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
				{
					cmdID = GetCmdID1(reqObj);
				}
				else
				{
					cmdID = GetCmdID2(reqObj);
				}
            }
            catch
            {
                return ZPort.SEND_ERROR_CODE.INVALID_CMD_ID;
            }
			
			ZPort.SEND_ERROR_CODE retVal;
		
			// SPI_VER1 payloads keep multi-byte fields high byte first; every other version sets
			// swap, writing them low byte first. APP_MSG types force swapping regardless, inside
			// MakePayloadBfr.
			if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
			{
				retVal = MakePayloadBfr(reqObj, ref tmpObjBfr, false);
			}
			else //SPI_VER2
			{
				retVal = MakePayloadBfr(reqObj, ref tmpObjBfr, true);
			}

            if (retVal != ZPort.SEND_ERROR_CODE.NO_ERROR) 
            {
                return retVal;
            }
            try
            {
                // FormatBuffer wraps the command ID and payload bytes into a frame for the current
                // format; both a false return from SendBuffer and any exception from framing or
                // sending report COM_PORT_WRITE_ERROR.
                byte[] sendBuffer = outBuffer.FormatBuffer(cmdID, tmpObjBfr);
                if (!transportManager.SendBuffer(associatedPort, sendBuffer))
                {
                    return ZPort.SEND_ERROR_CODE.COM_PORT_WRITE_ERROR;
                }
            }
            catch
            {
                return ZPort.SEND_ERROR_CODE.COM_PORT_WRITE_ERROR;
            }

            return ZPort.SEND_ERROR_CODE.NO_ERROR;
        }

        // Massage payload data per spec
        private void AddByte(ref ArrayList mainAL, FieldInfo fldInfo, object obj)
        {
            // Unboxing cast, so the field must be declared exactly as byte; MakePayloadBfr calls
            // this only for such fields.
            mainAL.Add((byte)fldInfo.GetValue(obj));
        }

        /// <summary>
        /// Writes the value high byte first, then reverses the two bytes just appended when swap is
        /// set. For example 0x1234 is appended as 12 34, or as 34 12 with swap.
        /// </summary>
        private void AddInt16(ref ArrayList mainAL, FieldInfo fldInfo, object obj, bool swap)
        {
            Int16 tmpInt16 = Convert.ToInt16(fldInfo.GetValue(obj));
            mainAL.Add((byte)(tmpInt16 >> 8));
            mainAL.Add((byte)(tmpInt16 & 0xff));
            if (swap == true)
            {
                ReverseBytes(mainAL, mainAL.Count - Marshal.SizeOf(tmpInt16), Marshal.SizeOf(tmpInt16));
            }
        }

        /// <summary>
        /// Same as AddInt16 for an unsigned field; Convert.ToUInt16 also accepts boxed enum values,
        /// which is how AddEnum reuses it.
        /// </summary>
        private void AddUInt16(ref ArrayList mainAL, FieldInfo fldInfo, object obj, bool swap)
        {
            UInt16 tmpUInt16 = Convert.ToUInt16(fldInfo.GetValue(obj));
            mainAL.Add((byte)(tmpUInt16 >> 8));
            mainAL.Add((byte)(tmpUInt16 & 0xff));
            if (swap == true)
            {
                ReverseBytes(mainAL, mainAL.Count - Marshal.SizeOf(tmpUInt16), Marshal.SizeOf(tmpUInt16));
            }
        }

        /// <summary>
        /// Overload for a plain value, used per element by AddUInt16Array.
        /// </summary>
        private void AddUInt16(ref ArrayList mainAL, UInt16 i16, bool swap)
        {
            mainAL.Add((byte)(i16 >> 8));
            mainAL.Add((byte)(i16 & 0xff));
            if (swap == true)
            {
                ReverseBytes(mainAL, mainAL.Count - Marshal.SizeOf(i16), Marshal.SizeOf(i16));
            }
        }

        /// <summary>
        /// Four bytes, most significant first; with swap the block is reversed, so 0x01020304
        /// becomes 04 03 02 01.
        /// </summary>
        private void AddUInt32(ref ArrayList mainAL, FieldInfo fldInfo, object obj, bool swap)
        {
            UInt32 tmpUInt32 = Convert.ToUInt32(fldInfo.GetValue(obj));
            mainAL.Add((byte)(tmpUInt32 >> 24));
            mainAL.Add((byte)((tmpUInt32 >> 16) & 0xff));
            mainAL.Add((byte)((tmpUInt32 >> 8) & 0xff));
            mainAL.Add((byte)(tmpUInt32 & 0xff));
            if (swap == true)
            {
                ReverseBytes(mainAL, mainAL.Count - Marshal.SizeOf(tmpUInt32), Marshal.SizeOf(tmpUInt32));
            }
        }

        /// <summary>
        /// Eight-byte version of the same scheme; ReverseBytes reverses the whole block of eight.
        /// </summary>
        private void AddUInt64(ref ArrayList mainAL, FieldInfo fldInfo, object obj, bool swap)
        {
            UInt64 tmpUInt64 = Convert.ToUInt64(fldInfo.GetValue(obj));
            mainAL.Add((byte)(tmpUInt64 >> 56));
            mainAL.Add((byte)((tmpUInt64 >> 48) & 0xff));
            mainAL.Add((byte)((tmpUInt64 >> 40) & 0xff));
            mainAL.Add((byte)((tmpUInt64 >> 32) & 0xff));
            mainAL.Add((byte)((tmpUInt64 >> 24) & 0xff));
            mainAL.Add((byte)((tmpUInt64 >> 16) & 0xff));
            mainAL.Add((byte)((tmpUInt64 >> 8) & 0xff));
            mainAL.Add((byte)(tmpUInt64 & 0xff));
            if (swap == true)
            {
                ReverseBytes(mainAL, mainAL.Count - Marshal.SizeOf(tmpUInt64), Marshal.SizeOf(tmpUInt64));
            }
        }

        /// <summary>
        /// Appends array elements unchanged. A null array adds nothing. An array of 255 or more
        /// elements is a variable-length placeholder: only preVal elements are written, preVal
        /// being the value of the last byte field before it, e.g. a 255-element array after a byte
        /// field holding 6 writes six bytes.
        /// </summary>
        private void AddByteArray(ref ArrayList mainAL, FieldInfo fldInfo, object obj, uint preVal)
        {
            byte[] values = (byte[])fldInfo.GetValue(obj);
            int arrayLength;
            if (values != null)
            {
                arrayLength = values.Length;
                if (values.Length >= VARIABLE_FIELD_LENGTH) // per SPI doc length of variable fields will be set to 255
                {
                    arrayLength = (int)preVal;
                }
                for (int i = 0; i < arrayLength; i++)
                {
                    mainAL.Add(values[i]);
                }
            }
        }

        /// <summary>
        /// Element-wise counterpart of AddByteArray: preVal gives the element count for a
        /// placeholder array, and each element contributes two bytes, swapped or not.
        /// </summary>
        private void AddUInt16Array(ref ArrayList mainAL, FieldInfo fldInfo, object obj, uint preVal, bool swap)
        {
            ushort[] values = (ushort[])fldInfo.GetValue(obj);
            int arrayLength;

            if (values != null)
            {
                arrayLength = values.Length;
                if (values.Length >= VARIABLE_FIELD_LENGTH) // per SPI doc length of variable fields will be set to 255
                {
                    arrayLength = (int)preVal;
                }
                for (int i = 0; i < arrayLength; i++)
                {
                    AddUInt16(ref mainAL, values[i], swap);
                }
            }
        }

        /// <summary>
        /// Maps the nested OAD request type name, already stripped of its enclosing type, to its
        /// one-byte message ID, case-insensitively.
        /// </summary>
        private byte GetOadMsgID1(string objName)
        {
            return (byte)(EVTARIX.ZPI1.SYS_APP_MSG.OAD_REQ_MESSAGE_ID)Enum.Parse(typeof(EVTARIX.ZPI1.SYS_APP_MSG.OAD_REQ_MESSAGE_ID), objName, true);
        }
        private byte GetOadMsgID2(string objName)
        {
            return (byte)(EVTARIX.ZPI2.APP_MSG.OAD_REQ_MESSAGE_ID)Enum.Parse(typeof(EVTARIX.ZPI2.APP_MSG.OAD_REQ_MESSAGE_ID), objName, true);
        }

        /// <summary>
        /// Encodes a nested OAD request: one message-ID byte, then the request's fields with
        /// swapping on, except that the byte at offset 1 of those fields is replaced by the field
        /// byte count minus two. For example a 7-byte field block gets 5 at that offset. Returns
        /// UNSUPPORT_OAD_VERSION before writing anything when oadProVer is above the latest known
        /// version.
        /// </summary>
        private ZPort.SEND_ERROR_CODE AddOadMsg(ref ArrayList mainAL, string className, object oadObj)
        {
            ZPort.SEND_ERROR_CODE retVal = ZPort.SEND_ERROR_CODE.NO_ERROR;

            // The OAD request type is expected to be nested in the APP_MSG type, whose name has
            // the form Outer+Inner, so removing the outer name plus one character leaves Inner.
            string tmpOadMsgParseStr = oadObj.GetType().ToString().Remove(0, className.Length + 1);
            // An undefined version is treated like the latest. An older defined version matches
            // only the part of the type name starting at "ZLMSGID_"; a newer one is not supported.
            if (oadProVer != OAD_VER_UNDEFINED && oadProVer < OAD_VER_LATEST)
            {
                tmpOadMsgParseStr = tmpOadMsgParseStr.Substring(tmpOadMsgParseStr.IndexOf("ZLMSGID_"));
            }
            else
            {
                if (oadProVer > OAD_VER_LATEST)
                {
                    return ZPort.SEND_ERROR_CODE.UNSUPPORT_OAD_VERSION;
                }
            }

			// With a format other than the two versions, no message-ID byte is written but the
			// fields still are.
			if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
			{
				mainAL.Add(GetOadMsgID1(tmpOadMsgParseStr));
			}
			else
			{
				if (mtVer == ZPort.SpiFormatVersion.SPI_VER2)
				{
					mainAL.Add(GetOadMsgID2(tmpOadMsgParseStr));
				}
			}

            ArrayList tmpObjBfr = new ArrayList();
            // Encoded into a separate list so the length byte can be rewritten while copying into
            // mainAL.
            retVal = MakePayloadBfr(oadObj, ref tmpObjBfr, true);     //add oad msg
            if (retVal == ZPort.SEND_ERROR_CODE.NO_ERROR)
            {
                // Customized for OAD spec constraints.
                for (int i = 0; i < tmpObjBfr.Count; i++) 
                {
                    if (i == 1) 
                    {
                        mainAL.Add((byte)(tmpObjBfr.Count - 2));
                    }
					else
					{
						mainAL.Add((byte)tmpObjBfr[i]);
					}
                }
            }
            return retVal;
        }

        /// <summary>
        /// Location message IDs are 16-bit and are returned to the caller as the cluster ID rather
        /// than written into the payload.
        /// </summary>
        private ushort GetLocMsgID1(string objName)
        {
            return (ushort)(EVTARIX.ZPI1.SYS_APP_MSG.LOC_REQ_MESSAGE_ID)Enum.Parse(typeof(EVTARIX.ZPI1.SYS_APP_MSG.LOC_REQ_MESSAGE_ID), objName, true);
        }
        private ushort GetLocMsgID2(string objName)
        {
            return (ushort)(EVTARIX.ZPI2.APP_MSG.LOC_REQ_MESSAGE_ID)Enum.Parse(typeof(EVTARIX.ZPI2.APP_MSG.LOC_REQ_MESSAGE_ID), objName, true);
        }

        /// <summary>
        /// Sets cID from the nested type name and appends the nested fields directly to mainAL with
        /// swapping on; unlike OAD, no ID or length byte is added here, since AddObject writes the
        /// cluster and length bytes in the outer header.
        /// </summary>
        private ZPort.SEND_ERROR_CODE AddLocMsg(ref ArrayList mainAL, string className, object locObj, ref ushort cID)
        {
			string tmpLocMsgParseStr = locObj.GetType().ToString().Remove(0, className.Length + 1);
			if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
			{
				cID = GetLocMsgID1(tmpLocMsgParseStr);
			}
			else
			{
				if (mtVer == ZPort.SpiFormatVersion.SPI_VER2)
				{
					cID = GetLocMsgID2(tmpLocMsgParseStr);
				}
			}
            return MakePayloadBfr(locObj, ref mainAL, true);
        }

        /// <summary>
        /// Handles the object-typed field of an APP_MSG. A null value adds nothing. A byte[] value
        /// is appended like any byte array, using preVal for placeholders. Any other value is a
        /// nested message whose codec is chosen by the endpoint byte at the start of the payload;
        /// unknown endpoints raise an error event and return INVALID_PARAM.
        /// </summary>
        private ZPort.SEND_ERROR_CODE AddSysAppMsg(ref ArrayList mainAL, byte endpoint, FieldInfo fldInfo, object obj, uint preVal, ref ushort clusterID)
        {
            ZPort.SEND_ERROR_CODE retVal = ZPort.SEND_ERROR_CODE.NO_ERROR;

            string typeName = obj.GetType().ToString();

            object fldInfoVal = fldInfo.GetValue(obj);

            if (fldInfoVal != null)
            {
                if (fldInfoVal.GetType().Equals(Type.GetType("System.Byte[]")))
                {
                    AddByteArray(ref mainAL, fldInfo, obj, preVal);
                }
                else
                {
                    switch (endpoint)
                    {
                        case ENDPOINT_OAD:
                            clusterID = OAD_CLUSTERID;
                            retVal = AddOadMsg(ref mainAL, typeName, fldInfoVal);
                            break;
                        case ENDPOINT_LOCATION_DONGLE:
                            retVal = AddLocMsg(ref mainAL, typeName, fldInfoVal, ref clusterID);
                            break;
                        default:
                            OnMsgQueueError(new ErrorEventArgs(new Exception("Invalid message found in SYS_APP_MSG")));
                            retVal = ZPort.SEND_ERROR_CODE.INVALID_PARAM;
                            break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// For a field of an APP_MSG type, the nested message is appended and the outer header
        /// patched afterwards: cluster ID bytes when a nonzero ID came back, and the byte at index
        /// 6 set to the number of bytes the nested message added. This needs at least 7 header
        /// bytes to precede the object field. Other object fields are encoded recursively with the
        /// caller's swap setting.
        /// </summary>
        private ZPort.SEND_ERROR_CODE AddObject(ref ArrayList mainAL, FieldInfo fldInfo, object obj, uint preVal, bool swap)
        {
            ZPort.SEND_ERROR_CODE retVal;
            string typeName = obj.GetType().ToString();
            object fieldInfoVal = fldInfo.GetValue(obj);

            if (typeName.EndsWith("APP_MSG"))
            {
                ushort savedLocClusterID = 0;
                // Byte count before the nested message, the baseline for the length byte; e.g.
                // with 7 bytes present and 12 nested bytes added, index 6 becomes 12.
                byte savedByteLen = (byte)mainAL.Count;

                retVal = AddSysAppMsg(ref mainAL, (byte)mainAL[SYS_APP_ENDPOINT_INDEX], fldInfo, obj, preVal, ref savedLocClusterID);
                if (savedLocClusterID != 0)
                {
                    mainAL[SYS_APP_CLUSTER_INDEX] = (byte)(savedLocClusterID & 0xff);
                    // Cluster ID is stored low byte first, e.g. 0x0102 becomes 02 01 at indices 4
                    // and 5.
                    mainAL[SYS_APP_CLUSTER_INDEX + 1] = (byte)(savedLocClusterID >> 8);
                }
                mainAL[SYS_APP_LEN_INDEX] = (byte)(mainAL.Count - savedByteLen);
            }
            else
            {
	            retVal = MakePayloadBfr(fieldInfoVal, ref mainAL, swap);
            }

            return retVal;
        }

        /// <summary>
        /// Encodes an enum by its underlying type: byte-based enums write one byte without
        /// swapping, and UInt16, Int16 and UInt32 ones reuse the integer writers. Other underlying
        /// types, such as int or sbyte, return INVALID_ENUM_TYPE and write nothing.
        /// </summary>
        private ZPort.SEND_ERROR_CODE AddEnum(ref ArrayList mainAL, FieldInfo fldInfo, object obj, bool swap)
        {
            if (Enum.GetUnderlyingType(fldInfo.FieldType.UnderlyingSystemType).Equals(Type.GetType("System.Byte")))
            {
                mainAL.Add((byte)fldInfo.GetValue(obj));
            }
            else if (Enum.GetUnderlyingType(fldInfo.FieldType.UnderlyingSystemType).Equals(Type.GetType("System.UInt16")))
            {
                AddUInt16(ref mainAL, fldInfo, obj, swap);
            }
            else if (Enum.GetUnderlyingType(fldInfo.FieldType.UnderlyingSystemType).Equals(Type.GetType("System.Int16")))
            {
                AddInt16(ref mainAL, fldInfo, obj, swap);
            }
            else if (Enum.GetUnderlyingType(fldInfo.FieldType.UnderlyingSystemType).Equals(Type.GetType("System.UInt32")))
            {
                AddUInt32(ref mainAL, fldInfo, obj, swap);
            }
            else
            {
                return ZPort.SEND_ERROR_CODE.INVALID_ENUM_TYPE;
            }
            return ZPort.SEND_ERROR_CODE.NO_ERROR;
        }

        /// <summary>
        /// Appends the encoding of each public field of payloadObj to al, in the order GetFields
        /// returns them; that order is the wire order and must match the order PopulateRspObj
        /// reads. Returns the first non-success code, leaving any bytes already appended in al.
        /// </summary>
        private ZPort.SEND_ERROR_CODE MakePayloadBfr(object payloadObj, ref ArrayList al, bool doSwap)
        {
            // Value of the most recent byte field, which serves as the element count for a
            // following variable-length array.
            uint preVal = 0;
            Type t = payloadObj.GetType();
            // unseal Cache monitoring
            object Cache = t.GetType().GetProperty("Cache",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(t, null);
            // If the runtime type exposes a non-public Cache with an m_fieldInfoCache field, that
            // field is set to null before GetFields runs; the null-conditional calls make this a
            // no-op when either member is absent.
            Cache?.GetType().GetField("m_fieldInfoCache",
                BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.NonPublic)?.SetValue(Cache, null);

            FieldInfo[] fieldInfo = t.GetFields();
            ZPort.SEND_ERROR_CODE retVal = ZPort.SEND_ERROR_CODE.NO_ERROR;

            // APP_MSG payloads are written low byte first whatever the caller passed, which is
            // also what their nested OAD and location messages use.
            if (payloadObj.GetType().ToString().EndsWith("APP_MSG"))
            {
				doSwap = true;
			}

            foreach (FieldInfo fldInfo in fieldInfo)
            {
				if (fldInfo.IsInitOnly == true)		//Skip Length field on Request Type Fields
				{
					continue;
				}
                if (fldInfo.FieldType.Equals(Type.GetType("System.Byte")))
                {   //byte is little endian, don't swap
                    preVal = (byte)fldInfo.GetValue(payloadObj);
                    AddByte(ref al, fldInfo, payloadObj);
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.Int16")))
                {
                    AddInt16(ref al, fldInfo, payloadObj, doSwap);
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt16")))
                {
                    AddUInt16(ref al, fldInfo, payloadObj, doSwap);
                }
		        else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt32")))
        		{
                	AddUInt32(ref al, fldInfo, payloadObj, doSwap);
            	}
            	else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt64")))
            	{
                	AddUInt64(ref al, fldInfo, payloadObj, doSwap);
            	}
			    else if (fldInfo.FieldType.Equals(Type.GetType("System.Byte[]")))
			    {
                	AddByteArray(ref al, fldInfo, payloadObj, preVal);
                	// Reset so a count is consumed by the first array after its byte field and not
                	// reused.
                	preVal = 0;
				}
        		else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt16[]")))
			    {
                	AddUInt16Array(ref al, fldInfo, payloadObj, preVal, doSwap);
                	preVal = 0;
			    }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.Object")))
                {
                    // preVal passes through to AddObject for byte[] contents of an APP_MSG.
                    retVal = AddObject(ref al, fldInfo, payloadObj, preVal, doSwap);
                }
                else if (fldInfo.FieldType.BaseType.Equals(Type.GetType("System.Enum")))
                {
                    retVal = AddEnum(ref al, fldInfo, payloadObj, doSwap);
                }
                else
                {
                    // Field types with no encoder mark the send as INVALID_PARAM.
                    retVal = ZPort.SEND_ERROR_CODE.INVALID_PARAM;
                }
                // The first field that fails to encode ends the payload with its error.
                if (retVal != ZPort.SEND_ERROR_CODE.NO_ERROR)
                {
                    break;
                }
            }
            return retVal;
		}

        // Event handler to process incoming com port data
        private void OnDataAvail(DataAvailEventArgs eRawData)
        {
            if (eRawData.ComPortName == associatedPort)	// use 2x filters for rx
            {
                // GetPacketsData returns a list of byte arrays, each treated as one packet and
                // decoded independently, so one bad packet does not stop the rest.
                ArrayList packetDataList = inBuffer.GetPacketsData(eRawData.DataBuffer);
                foreach (byte[] packetData in packetDataList)
                {
					byte[] refByteArray = null;
					try
					{
						// Copied first because decoding with swapping reverses bytes inside
						// packetData, so the copy keeps the received bytes for the warning dump.
						refByteArray = (byte[])(packetData.Clone());

						// With a format other than the two versions, the packet is dropped without
						// a warning.
						if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
						{
							ProcessPacket1(packetData);
						}
						else if (mtVer == ZPort.SpiFormatVersion.SPI_VER2)
						{
							ProcessPacket2(packetData);
						}
					}
					catch
					{
						// Any exception while decoding, including one from a MsgAvail subscriber,
						// is reported here as a warning with a hex dump, and processing moves on
						// to the next packet.
						OnMsgQueueError(new ErrorEventArgs(new Exception("Warning: Unsupported or unformatted message received.  Raw data: " +
						                                                 ByteArrayToString(refByteArray))));
					}
                }
            }
        }

        // Event handler for port error
        private void OnMsgQueueError(ErrorEventArgs e)
        {
            // Errors thrown by subscribers are swallowed so that reporting never throws back into
            // the caller, including the transport manager's connection-error path.
            if (OnMsgQueueErrorHandler != null)
            {
                try
                {
                    OnMsgQueueErrorHandler(e);
                }
                catch 
                {
                }
            }
        }

		// Utility function to convert bytes to hex string
		private string ByteArrayToString(byte[] buffer)
		{
			// Sixteen bytes per line, each line starting with a newline and four spaces; 20 bytes
			// give one full line and one line of four. Null yields an empty string.
			string hexBfr = "";
			if (buffer != null) 
			{
				for (int i = 0; i < buffer.Length; i++) 
				{
					if (i % 16 == 0) {
						hexBfr = hexBfr + "\n    ";
					}
					hexBfr = hexBfr + buffer[i].ToString("X2") + " ";
				}
			}
			return hexBfr;
		}

        // Start response queue
        public void StartQueue()
        {
            // IsStarted reflects whether OpenConnection reported success, and StopQueue acts only
            // when it did.
            started = transportManager.OpenConnection(associatedPort);
        }
        public bool IsStarted
        {
            get
            {
				return this.started;
			}
        }
			
		#region Internal Properties
		/// <summary>
		/// Consulted by AddOadMsg each time an OAD request is encoded, so a change applies to the
		/// next send.
		/// </summary>
		internal int OadProtocolVer
		{
			get
			{
				return oadProVer;
			}
			set
			{
				oadProVer = value;
			}
		}
        /// <summary>
        /// Once inBuffer has identified the format, assignments are ignored; the detected version
        /// arrives through inBuffer_OnFmtFoundHandler instead.
        /// </summary>
        internal ZPort.SpiFormatVersion MtVer
        {
            get
            {
                return mtVer;
            }
            set
            {
				if (inBuffer.IsKnownFormat == false)	//cannot override format until spec is match
				{
					mtVer = value;
					outBuffer.SetMTFormat(mtVer);
				}
			}
        }


        /// <summary>
        /// Setting this to false re-enables the MtVer setter; true makes it ignore assignments.
        /// </summary>
        internal bool IsKnownFormat
        {
			set
			{
				inBuffer.IsKnownFormat = value;
			}
		}
		#endregion
			
        /// <summary>
        /// If closing throws, an error event is raised and started stays true, so a later call
        /// tries again.
        /// </summary>
        internal void StopQueue()
        {
            if (started)
            {
				// Close the port
                try
                {
                    Debug.WriteLine("MsgQueue::StopQueue()-> Closing Port " + associatedPort);
                    transportManager.CloseConnection(associatedPort);
                    started = false;
                }
                catch
                {
                    OnMsgQueueError(new ErrorEventArgs(new Exception("Unable to open " + associatedPort)));
                }
            }
        }

        /// <summary>
        /// Reverses length bytes in place from start, e.g. 01 02 03 04 becomes 04 03 02 01; lengths
        /// of 0 or 1 change nothing. The Get readers call this and therefore modify the packet
        /// buffer itself.
        /// </summary>
        private void ReverseBytes(byte[] swapBuf, int start, int length)
        {
            byte tmp;
            if (length > 1)
            {
                for (int i=0; i<length/2; i++)
                {
                    tmp = swapBuf[start + i];
                    swapBuf[start + i] = swapBuf[start + length - i - 1];
                    swapBuf[start + length - i - 1] = tmp;
                }
            }
        }
        /// <summary>
        /// ArrayList version used by the Add writers on bytes they have just appended.
        /// </summary>
        private void ReverseBytes(ArrayList swapBuf, int start, int length)
        {
            byte tmp;
            if (length > 1)
            {
                for (int i=0; i<length/2; i++)
                {
                    tmp = (byte)swapBuf[start + i];
                    swapBuf[start + i] = swapBuf[start + length - i - 1];
                    swapBuf[start + length - i - 1] = tmp;
                }
            }
        }


        // *** This is the area we need to customize for each version of the API ***//
        private void ProcessPacket1(byte[] packetData)
        {
            // SPI_VER1 layout: bytes 0 and 1 hold the message ID high byte first, byte 2 is
            // skipped, and fields start at index 3 with swapping on, so multi-byte fields are read
            // high byte first.
            object rspObj;
            int i = 0;

            // Extract message ID and lookup command class name

            UInt16 msgID = (ushort)((packetData[i++]<<8) | (packetData[i++] & 0xff));
			i++;
            // An ID that is not a MESSAGE_ID member converts to its number, no type of that name
            // is found, and the following reflection call throws; OnDataAvail turns that into the
            // warning.
            EVTARIX.ZPI1.MESSAGE_ID msgIDObj = (EVTARIX.ZPI1.MESSAGE_ID)msgID;
            Type rspCmdType = assembly.GetType(CLASS_PREFIX1 + msgIDObj.ToString());
            rspObj = assembly.CreateInstance(CLASS_PREFIX1 + msgIDObj.ToString());

            // unseal Cache monitoring
            object Cache = rspCmdType.GetType().GetProperty("Cache",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(rspCmdType, null);
            Cache?.GetType().GetField("m_fieldInfoCache",
                BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.NonPublic)?.SetValue(Cache, null);

            // Get field information
            FieldInfo[] fieldInfo = rspCmdType.GetFields();

            // Fields are read in GetFields order from index 3; the same index advances through
            // nested objects and arrays.
            PopulateRspObj(ref rspObj, fieldInfo, packetData, ref i, true);

            // Trigger event handlers
            MsgAvailEventArgs eRx = new MsgAvailEventArgs(rspObj, msgIDObj);
            // Subscribers get the filled object and its enum ID; with none registered the decoded
            // message is discarded.
            if (OnMsgAvailHandler != null)
            {
                OnMsgAvailHandler(eRx);
            }
        }

		/// <summary>
		/// SPI_VER2 layout: byte 0 is skipped, bytes 1 and 2 hold the message ID high byte first,
		/// and fields start at index 3 without swapping, so multi-byte fields are read in
		/// BitConverter's host order.
		/// </summary>
		private void ProcessPacket2(byte[] packetData)
		{
            object rspObj;
            int i = 0;

            // Extract message ID and lookup command class name
			i++;
            UInt16 msgID = (ushort)((packetData[i++]<<8) | (packetData[i++] & 0xff));
            EVTARIX.ZPI2.MESSAGE_ID msgIDObj = (EVTARIX.ZPI2.MESSAGE_ID)msgID;
            Type rspCmdType = assembly.GetType(CLASS_PREFIX2 + msgIDObj.ToString());
            rspObj = assembly.CreateInstance(CLASS_PREFIX2 + msgIDObj.ToString());

            // unseal Cache monitoring
            object Cache = rspCmdType.GetType().GetProperty("Cache",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(rspCmdType, null);
            Cache?.GetType().GetField("m_fieldInfoCache",
                BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.NonPublic)?.SetValue(Cache, null);

            // Get field information
            FieldInfo[] fieldInfo = rspCmdType.GetFields();

			PopulateRspObj(ref rspObj, fieldInfo, packetData, ref    i, false);			

            // Trigger event handlers
            MsgAvailEventArgs eRx = new MsgAvailEventArgs(rspObj, msgIDObj);
            if (OnMsgAvailHandler != null)
            {
                OnMsgAvailHandler(eRx);
            }
        }


        /// <summary>
        /// Returns the byte at i and also stores it in val, which the caller keeps as the count for
        /// a following array, then advances i.
        /// </summary>
        private byte GetByte(byte[] bfr, ref int val, ref int i)
        {
            val = bfr[i];
            return bfr[i++];
        }

        /// <summary>
        /// With swap, the two bytes are reversed in place before BitConverter reads them; on a
        /// little-endian host the bytes 12 34 thus read as 0x1234, and as 0x3412 without swap.
        /// Advances i by two.
        /// </summary>
        private UInt16 GetUInt16(byte[] bfr, ref int i, bool swap)
        {
            UInt16 retVal = 0;
            if (swap == true)
            {
                ReverseBytes(bfr, i, Marshal.SizeOf(retVal));
            }
            retVal = BitConverter.ToUInt16(bfr, i);
            i += Marshal.SizeOf(retVal);
            return retVal;
        }

        /// <summary>
        /// Same as GetUInt16 over four bytes.
        /// </summary>
        private UInt32 GetUInt32(byte[] bfr, ref int i, bool swap)
        {
            UInt32 retVal = 0;
            if (swap == true)
            {
                ReverseBytes(bfr, i, Marshal.SizeOf(retVal));
            }
            retVal = BitConverter.ToUInt32(bfr, i);
            i += Marshal.SizeOf(retVal);
            return retVal;
        }

        /// <summary>
        /// Same as GetUInt16 over eight bytes.
        /// </summary>
        private UInt64 GetUInt64(byte[] bfr, ref int i, bool swap)
        {
            UInt64 retVal = 0;
            if (swap == true)
            {
                ReverseBytes(bfr, i, Marshal.SizeOf(retVal));
            }
            retVal = BitConverter.ToUInt64(bfr, i);
            i += Marshal.SizeOf(retVal);
            return retVal;
        }

        /// <summary>
        /// Length comes from the field's existing array, or from assignedLength when the field is
        /// null. A length of exactly 255 marks a variable-length array: assignedLength is used if
        /// nonzero, otherwise everything up to the end of the packet. For example a byte[255] field
        /// after a byte field holding 4 reads four bytes; a null field with no count reads none.
        /// </summary>
        private byte[] GetBytes(byte[] bfr, object arrayObj, ref int i, int assignedLength)
        {
            int length;
            if (arrayObj != null) 
            {
                // Most arrays are init to the length
                length = ((byte[])arrayObj).Length;
            }
            else
            {
                length = assignedLength;
            }
            if (length == VARIABLE_FIELD_LENGTH)     // variable length array - see if message length defined
            {
                // if message length is not set, just copy everything till the end
                if (assignedLength != 0)
                {
                    length = assignedLength;
                }
                else
                {
                    length = bfr.Length - i;
                }
            }

            // BlockCopy throws if fewer than length bytes remain, which OnDataAvail reports as a
            // warning.
            byte[] retAry = new byte[length];
            Buffer.BlockCopy(bfr, i, retAry, 0, length);
            i += length;
            return retAry;
        }

        /// <summary>
        /// Element count comes from the field's existing array, and a 255-element placeholder takes
        /// assignedLength, which may be zero. A null field takes assignedLength or, if that is
        /// zero, as many whole UInt16 values as remain, e.g. 7 remaining bytes give 3.
        /// </summary>
        private UInt16[] GetUInt16s(byte[] bfr, object arrayObj, ref int i, int assignedLength, bool swap)
        {
            int length;
            try
            {
                length = ((ushort[])arrayObj).Length;
                if (length == VARIABLE_FIELD_LENGTH)     // variable length array - see if message length defined
                {
                    length = assignedLength;
                }
            }
            catch  // conversion to UInt16[] may throw
            {
                if (assignedLength != 0)
                {
                    length = assignedLength;
                }
                else
                {
                    length = (bfr.Length - i)/2;
                }
            }
            UInt16[] retVal = new UInt16[length];
            for (int j=0; j<length; j++)
            {
                retVal[j] = GetUInt16(bfr, ref i, swap);
            }
            return retVal;
        }

        /// <summary>
        /// Decodes an object-typed field. Inside an APP_MSG_RESPONSE the source endpoint picks the
        /// nested type: for OAD under SPI_VER1 the next byte is its response ID, for the location
        /// dongle under SPI_VER1 the cluster ID read earlier is the ID. Other endpoints read the
        /// field as a byte array. Outside APP_MSG_RESPONSE, the type is named after the field with
        /// "Class" appended.
        /// </summary>
        private object GetObject(byte[] bfr, FieldInfo fldInfo, object rspObj, ref int i, byte ep, ushort cID, int preVal, bool swap)
        {
            string origCmdName = null;
            object sysAppMsg;
            Type t;
			Type rspObjType = rspObj.GetType();			
            string rspTypeName = rspObjType.ToString();

            if (rspTypeName.EndsWith("APP_MSG_RESPONSE"))
            {
                switch (ep)
                {
                    case ENDPOINT_OAD:
						try
						{
						if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
						{
                        	EVTARIX.ZPI1.SYS_APP_MSG_RESPONSE.OAD_RSP_MESSAGE_ID origCmd = (EVTARIX.ZPI1.SYS_APP_MSG_RESPONSE.OAD_RSP_MESSAGE_ID)bfr[i++];
                        	origCmdName = origCmd.ToString();
						}
						}
						catch (Exception e)
						{
							OnMsgQueueError(new ErrorEventArgs(e));
						}
                        break;
                    case ENDPOINT_LOCATION_DONGLE:
                        try
						{
							if (mtVer == ZPort.SpiFormatVersion.SPI_VER1)
							{
	                        	EVTARIX.ZPI1.SYS_APP_MSG_RESPONSE.LOC_RSP_MESSAGE_ID origCmd = (EVTARIX.ZPI1.SYS_APP_MSG_RESPONSE.LOC_RSP_MESSAGE_ID)cID;
	                        	origCmdName = origCmd.ToString();
							}
						}
						catch (Exception e)
						{
							OnMsgQueueError(new ErrorEventArgs(e));
						}
                        break;
                }

                if ((ep == ENDPOINT_OAD) || (ep == ENDPOINT_LOCATION_DONGLE))
                {
                    // The nested type is looked up as Outer+Name with throwOnError set, so an
                    // unknown name throws here and OnDataAvail reports the packet.
                    t = assembly.GetType(rspTypeName + "+" + origCmdName, true);
                    sysAppMsg = assembly.CreateInstance(rspTypeName + "+" + origCmdName);
                    swap = false;    // do not reverse oad or location byte array
                }
                else
                {
                    // preVal gives the count if the field holds a 255-element placeholder or is
                    // null.
                    return GetBytes(bfr, (byte[])fldInfo.GetValue(rspObj), ref i, preVal);
                }
            }
            else
            {
                string typeName = fldInfo.Name;

                t = assembly.GetType(typeName + "Class");
                sysAppMsg = assembly.CreateInstance(typeName + "Class");
            }

            // unseal Cache monitoring
            object Cache = t.GetType().GetProperty("Cache",
                BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(t, null);
            Cache?.GetType().GetField("m_fieldInfoCache",
                BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.NonPublic)?.SetValue(Cache, null);

            PopulateRspObj(ref sysAppMsg, t.GetFields(), bfr, ref i, swap);

            return sysAppMsg;
        }

        /// <summary>
        /// Builds val elements of the nested type named Declaring+FieldItemClass, each filled in
        /// turn from the shared index; a count of zero yields an empty array.
        /// </summary>
        private object[] GetObjectArray(byte[] bfr, FieldInfo fldInfo, int val, ref int i, bool swap)
        {
            string typeName = (fldInfo.DeclaringType + "+" + fldInfo.Name + "ItemClass");
            Type objType = assembly.GetType(typeName);
            object[] retAry = new object[val];

            for (int j=0; j<val; j++)
            {
                object newObject = assembly.CreateInstance(typeName);

                // unseal Cache monitoring
                object Cache = objType.GetType().GetProperty("Cache",
                    BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)?.GetValue(objType, null);

                Cache?.GetType().GetField("m_fieldInfoCache",
                    BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.NonPublic)?.SetValue(Cache, null);

                PopulateRspObj(ref newObject, objType.GetFields(), bfr, ref i, swap);
                retAry[j] = newObject;
            }

            return retAry;
        }

        /// <summary>
        /// Fills rspObj's fields in the given order from packetData starting at index, advancing
        /// index past everything read. origSouceEp and locClusterID capture header values of an
        /// APP_MSG_RESPONSE for GetObject, and fields of unsupported types raise an error event
        /// without consuming bytes.
        /// </summary>
        private void PopulateRspObj(ref object rspObj, FieldInfo[] fieldInfo, byte[] packetData, ref int index, bool doSwap)
        {
            int preVal = 0;
            byte origSouceEp = ENDPOINT_OAD;     // initialize to avoid CS0165
            UInt16 locClusterID = 0;

            foreach (FieldInfo fldInfo in fieldInfo)
            {
                if (fldInfo.IsInitOnly == true)                 //Skip Length field
                {
                    continue;
                }
                if (fldInfo.FieldType.Equals(Type.GetType("System.Byte")))
                {   //Byte is little endian, don't swap
                    // In an APP_MSG_RESPONSE the byte at packet index 3 is the source endpoint;
                    // from there on this object's fields are read without swapping.
                    if ((index == 3) && (rspObj.GetType().ToString().EndsWith("APP_MSG_RESPONSE")))
                    {
                        origSouceEp = packetData[index];
                        doSwap = false;   // do not reverse oad message
                    }
                    fldInfo.SetValue(rspObj, GetByte(packetData, ref preVal, ref index));
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt16")))
                {
                    UInt16 tmpVar16 = GetUInt16(packetData, ref index, doSwap);
                    // A UInt16 that ends at index 9, so occupying bytes 7 and 8, is taken as the
                    // cluster ID for a location response.
                    if ((index == 9) && (rspObj.GetType().ToString().EndsWith("APP_MSG_RESPONSE")))
                    {
                        locClusterID = tmpVar16;
                    }
                    fldInfo.SetValue(rspObj, tmpVar16);
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt32")))
                {
                    fldInfo.SetValue(rspObj, GetUInt32(packetData, ref index, doSwap));
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt64")))
                {
                    fldInfo.SetValue(rspObj, GetUInt64(packetData, ref index, doSwap));
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.Byte[]")))
                {
					fldInfo.SetValue(rspObj, GetBytes(packetData, fldInfo.GetValue(rspObj), ref index, preVal));
                    // Reset after use so the count applies to one array only.
                    preVal = 0;
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.UInt16[]")))
                {
                    fldInfo.SetValue(rspObj, GetUInt16s(packetData, fldInfo.GetValue(rspObj), ref index, preVal, doSwap));
                    preVal = 0;
                }
                else if (fldInfo.FieldType.Equals(Type.GetType("System.Object")))
                {
                    // Receives the endpoint and cluster ID captured earlier in this same object,
                    // so those header fields must precede the object field.
                    fldInfo.SetValue(rspObj, GetObject(packetData, fldInfo, rspObj, ref index, origSouceEp, locClusterID, preVal, doSwap));
                }
                else if (fldInfo.FieldType.BaseType.Equals(Type.GetType("System.Enum")))
                {
                    // Byte enums do not update preVal, unlike plain byte fields.
                    if (Enum.GetUnderlyingType(fldInfo.FieldType.UnderlyingSystemType).Equals(Type.GetType("System.Byte")))
                    {
                        fldInfo.SetValue(rspObj, Enum.ToObject(fldInfo.FieldType, packetData[index++]));
                    }
                    else if (Enum.GetUnderlyingType(fldInfo.FieldType.UnderlyingSystemType).Equals(Type.GetType("System.UInt16")))
                    {
                        fldInfo.SetValue(rspObj, Enum.ToObject(fldInfo.FieldType, GetUInt16(packetData, ref index, doSwap)));
                    }
                    else
                    {
                        // Other underlying types are reported and consume no bytes, so later
                        // fields read from the same index.
                        OnMsgQueueError(new ErrorEventArgs(new Exception("Invalid enum " + fldInfo.Name)));
                    }
                }
                else if (fldInfo.FieldType.BaseType.Equals(Type.GetType("System.Array")))
                {
                    // Arrays of nested objects use preVal as their element count.
                    fldInfo.SetValue(rspObj, GetObjectArray(packetData, fldInfo, preVal, ref index, doSwap));
                }
                else
                {
                    OnMsgQueueError(new ErrorEventArgs(new Exception("Invalid field: " + fldInfo.Name + ".")));
                }
            }
        }

        /// <summary>
        /// Called by inBuffer when it identifies a format; sets mtVer directly, bypassing the MtVer
        /// setter's guard, and switches both buffers to the new format.
        /// </summary>
        private void inBuffer_OnFmtFoundHandler(ZPort.SpiFormatVersion version)
        {
			mtVer = version;
            inBuffer.SetMTFormat(version);
            outBuffer.SetMTFormat(version);
        }

    }
}
