/*
 * Reassembles MT frames from a byte stream that may arrive in arbitrary chunks. DataParser walks
 * each byte through a state machine of start byte, length, type, command, payload and check byte,
 * keeping the state and the partial frame in fields so a frame split across calls resumes where
 * the previous call stopped. The check byte is an XOR of length, type, command and payload. On a
 * match, the payload and header go to DataParserCallback as a ComParserData carrying an MtMsg tag;
 * on a mismatch the frame is logged and dropped, and ParserReset returns to hunting for the start
 * byte.
 */
using System;
using System.Collections;
using System.Linq;

namespace GaldaRo
{
    public class MtComParser
    {
        const string moduleName = "MtComParser";

        // **********************************************************
        // MT packet format
        // -------------------------------------
        // SOP | Len | Type | Cmd | Data | FCS 
        // -------------------------------------
        public static byte MT_UART_SOF = 0xFE;
        //**********************************************************

        public class ComParserData
        {
            /// <summary>
            /// For parsed frames this holds the payload bytes only, without header or check byte.
            /// </summary>
            public byte[] data;
            public object tag;      // User Defined Data Tag
        }

        /// <summary>
        /// Frame being assembled: dataPos counts payload bytes received so far and fcs is the
        /// running XOR.
        /// </summary>
        public class ParseData
        {
            public byte length;
            public byte dataPos;
            public byte type;
            public byte cmd;
            public ArrayList data;
            public byte fcs;
        }

        public delegate void DataParserDelegate(ComParserData comParserData);
        public DataParserDelegate DataParserCallback;

        /// <summary>
        /// Persists between DataParser calls so that a frame can span several input buffers.
        /// </summary>
        ParserState parserState;

        DataUtils dataUtils = new DataUtils();

        ParseData parseData = new ParseData();

        public MtComParser()
        {
            parserState = ParserState.Sop;
            parseData.data = new ArrayList();
        }

        /// <summary>
        /// Returns true whenever at least one byte was supplied, whether or not a frame completed
        /// or passed its check; null or empty input returns false and leaves the state untouched.
        /// </summary>
        public bool DataParser(byte[] data)
        {
            bool retVal = false;
            
            if (data != null && data.Length > 0)
            {
                byte parseByte = 0x00;

                for (int i = 0; i < data.Length; i++)
                {
                    parseByte = data[i];

                    switch (parserState)
                    {
                        case ParserState.Sop:
                            {
                                // Bytes before a start byte are logged and skipped; the running
                                // XOR is cleared here because the start byte is not part of it.
                                if (parseByte == MT_UART_SOF)
                                {
                                    parseData.dataPos = 0;
                                    parseData.fcs = 0;
                                    parserState = ParserState.Len;
                                }
                                else
                                {
                                    SharedObjects.log.Write(Logging.MsgType.Debug, moduleName, "Looking For SOP 0x" + parseByte.ToString("X2"));
                                }
                            }
                            break;

                        case ParserState.Len:
                            {
                                // Lengths above 252 are rejected and the parser stays in this
                                // state, so the next byte is tried as the length instead.
                                if (parseByte <= 252)
                                {
                                    parseData.length = parseByte;
                                    parseData.fcs ^= parseByte;
                                    parserState = ParserState.Type;
                                }
                                else
                                {
                                    SharedObjects.log.Write(Logging.MsgType.Error, moduleName, "Incoming Data Byte Length Exceeds Max Value 0x" + parseByte.ToString("X2") + " - Byte Discarded");
                                }
                            }
                            break;

                        case ParserState.Type:
                            {
                                parseData.type = parseByte;
                                parseData.fcs ^= parseByte;
                                parserState = ParserState.Cmd;
                            }
                            break;

                        case ParserState.Cmd:
                            {
                                parseData.cmd = parseByte;
                                parseData.fcs ^= parseByte;

                                // A zero length skips the payload state, and the next byte is
                                // taken as the check byte.
                                if (parseData.length > 0)
                                {
                                    parserState = ParserState.Data;
                                }
                                else
                                {
                                    parserState = ParserState.Fcs;
                                }
                            }
                            break;

                        case ParserState.Data:
                            {
                                if (parseData.data == null)
                                {
                                    parseData.data = new ArrayList();
                                }
                                parseData.data.Add(parseByte);
                                parseData.fcs ^= parseByte;
                                // dataPos is compared after incrementing, so a length of 3 moves
                                // to the check state right after the third payload byte.
                                if (++parseData.dataPos == parseData.length)
                                {
                                    parserState = ParserState.Fcs;
                                }
                            }
                            break;

                        case ParserState.Fcs:
                            {
                                // Example: FE 00 21 02 23 arrives here with fcs 0x00^0x21^0x02 =
                                // 0x23, which matches the received byte, so an MtMsg with an empty
                                // payload is posted.
                                if (parseData.fcs == parseByte)
                                {
                                    if (DataParserCallback != null)
                                    {
                                        // Message FCS is valid, post message
                                        ComParserData comParserData = new ComParserData();
                                        // The same array is shared by comParserData.data and
                                        // tag.data.
                                        comParserData.data = (byte[])parseData.data.ToArray(typeof(byte));

                                        MtMsg tag = new MtMsg();
                                        tag.length = parseData.length;
                                        tag.type = parseData.type;
                                        tag.cmd = parseData.cmd;
                                        tag.data = comParserData.data;
                                        tag.fcs = parseData.fcs;

                                        comParserData.tag = tag;

                                        DataParserCallback.Invoke(comParserData);
                                    }
                                    // The reset happens even with no subscriber, so a valid frame
                                    // nobody listens for is simply dropped.
                                    ParserReset();
                                }
                                else
                                {
                                    // Message FCS is invalid, discard the msg.
                                    String parserErr = "Incoming Message FCS Error" + Environment.NewLine;
                                    parserErr += "(Message Will Be Discarded)" + Environment.NewLine;
                                    parserErr += "Length = 0x" + parseData.length.ToString("X2") + Environment.NewLine;
                                    parserErr += "Type = 0x" + parseData.type.ToString("X2") + Environment.NewLine;
                                    parserErr += "Cmd = 0x" + parseData.cmd.ToString("X2") + Environment.NewLine;
                                    parserErr += "Data = 0x" + dataUtils.GetStringFromBytes((byte[])parseData.data.ToArray(typeof(byte)), " ", false) + Environment.NewLine;
                                    parserErr += "Fcs Received = 0x" + parseByte.ToString("X2") + Environment.NewLine;
                                    parserErr += "Fcs Calculated = 0x" + parseData.fcs.ToString("X2") + Environment.NewLine;

                                    SharedObjects.log.Write(Logging.MsgType.Error, moduleName, parserErr);

                                    // After dropping the frame, the bytes that follow the bad
                                    // check byte are scanned for a fresh start byte.
                                    ParserReset();
                                }

                                parserState = ParserState.Sop;
                            }
                            break;

                        default:
                            {
                                // Reached only if parserState holds a value outside the enum; the
                                // reset puts it back to hunting for the start byte.
                                SharedObjects.log.Write(Logging.MsgType.Error, moduleName, "Unknown Parser State 0x" + parserState.ToString("X2"));

                                // reset parser on unknown state
                                ParserReset();
                            }
                            break;

                    }
                }

                // mark the data as 'parsed' or handled at this point
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Clear the parser state and struct after certain error conditions are encountered
        /// </summary>
        public void ParserReset()
        {
            // A new ParseData with a fresh list replaces the old one, so nothing from an abandoned
            // frame carries into the next.
            parseData = new ParseData();
            parserState = ParserState.Sop;
            parseData.data = new ArrayList();
        }

        /// <summary>
        /// The numeric values do not follow frame order; DataParser sets each transition explicitly
        /// and never steps by incrementing.
        /// </summary>
        enum ParserState
        {
            Sop = 0,
            Type = 1,
            Cmd = 2,
            Len = 3,
            Data = 4,
            Fcs = 5
        }
    }
}
