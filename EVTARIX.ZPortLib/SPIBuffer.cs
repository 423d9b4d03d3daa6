using System;
using System.Collections;
using System.IO.Ports;

namespace EVTARIX.ZPortLib
{
    /// <summary>
    /// Builds outgoing frames and splits received bytes into checksummed packets, in one of two
    /// layouts that differ in header byte and field positions. Frame: header, three bytes (command
    /// ID high and low, payload count) whose order depends on the layout, payload, then XOR FCS.
    /// Example: 3-byte payload gives an 8-byte frame.
    /// </summary>
    internal class SPIBuffer
    {
        public delegate void FmtFoundEventHandler(ZPort.SpiFormatVersion version);
        public event FmtFoundEventHandler OnFmtFoundHandler;

        //smart energy constants
        private const int HEADER_LOC = 0;
        private const int DATA_START_INDEX = 1;
        private const int PAYLOAD_START_LOC = 4;
        private const int MIN_PACKET_LEN = 5;
        /// <summary>
        /// The two excluded bytes are the header and the FCS; everything between them is covered by
        /// the FCS.
        /// </summary>
        private const int PACKET_WRAPPER_SIZE = 2; //exclude header and FCS
        /// <summary>
        /// Milliseconds a partial packet may wait before its header is skipped.
        /// </summary>
        private const int MAX_PACKET_WAIT = 2500;

        //smart energy constants
        private const int CMDID_UPPERBYTE_LOC1 = 1;
        private const int CMDID_LOWERBYTE_LOC1 = 2;
        private const int PAYLOAD_CNT_LOC1 = 3;
        private const byte HEADER_VALUE1 = 0x02;

        //legacy constants
        private const int CMDID_UPPERBYTE_LOC2 = 2;
        private const int CMDID_LOWERBYTE_LOC2 = 3;
        private const int PAYLOAD_CNT_LOC2 = 1;
        private const byte HEADER_VALUE2 = 0xFE;

        //member variables
        private byte[] dataBfr = new byte[MIN_PACKET_LEN];
        private int totalCnt = 0;
        private DateTime hdrTS;
        private bool incomplete = false;
        private bool isKnownFmt = false;
        private int currPacketLen;
        private int upperByteLoc;
        private int lowerByteLoc;
        private int payloadCntLoc;
        private byte hdrVal;
        
        private ZPort.SpiFormatVersion spiVersion;

        public SPIBuffer()
        {
           
        }

        public ZPort.SpiFormatVersion SpiVersion
        {
            get
            {
                return spiVersion;
            }
        }

        public bool IsKnownFormat
        {
            get
            {
                return isKnownFmt;
            }

            set
            {
                isKnownFmt = value;
            }
        }

        /// <summary>
        /// Must be called before FormatBuffer, otherwise header and locations stay zero and the
        /// count overwrites the header byte.
        /// </summary>
        public void SetMTFormat(ZPort.SpiFormatVersion version)
        {
            if (version == ZPort.SpiFormatVersion.SPI_VER1)
            {
                upperByteLoc = CMDID_UPPERBYTE_LOC1;
                lowerByteLoc = CMDID_LOWERBYTE_LOC1;
                payloadCntLoc = PAYLOAD_CNT_LOC1;
                hdrVal = HEADER_VALUE1;
                spiVersion = version;
            }
            else
            {
                upperByteLoc = CMDID_UPPERBYTE_LOC2;
                lowerByteLoc = CMDID_LOWERBYTE_LOC2;
                payloadCntLoc = PAYLOAD_CNT_LOC2;
                hdrVal = HEADER_VALUE2;
                spiVersion = version;
            } 
            
        }

        public byte[] FormatBuffer(ushort commandID, ArrayList payload)
        {
            byte[] payBfr = new byte[payload.Count + MIN_PACKET_LEN];

            payBfr[HEADER_LOC] = hdrVal;
            payBfr[upperByteLoc] = (byte)(commandID >> 8);
            payBfr[lowerByteLoc] = (byte)(commandID & 0xFF);

            // Payload length is cast to a byte, so it must be 255 or less or the count wraps.
            payBfr[payloadCntLoc] = (byte)payload.Count;

            Buffer.BlockCopy(payload.ToArray(typeof(byte)) as byte[], 0, payBfr, PAYLOAD_START_LOC, payload.Count);
            // FCS is the XOR of bytes 1 through Length-2: command ID, count and payload.
            payBfr[PAYLOAD_START_LOC + payload.Count] = CalculateFCS(payBfr, DATA_START_INDEX, payBfr.Length - PACKET_WRAPPER_SIZE);
            return payBfr;

        }

        private byte CalculateFCS(byte[] fcsBuffer, int start, int length)
        {
            byte data = 0;
            for (int i = start; i < (start + length); i++)
            {
                    data ^= fcsBuffer[i];
            }
            return data;
        }

        public ArrayList GetPacketsData(byte[] inData)
        {
            ArrayList packets = new ArrayList();
            lock (dataBfr)
            {
                // Appends the new bytes first; leftovers from earlier calls stay at the front of
                // the buffer.
                UpdateBuffer(inData, totalCnt + inData.Length);
                if (isKnownFmt)
                {
                    while (PacketFound())
                    {
                        packets.Add(GetPacket());
                    }
                }
                else
                {
                    //try format 1
                    SetMTFormat(ZPort.SpiFormatVersion.SPI_VER1);
                    while (PacketFound())
                    {
                        packets.Add(GetPacket());
                    }

                    // didn't find figure out lets go with other if its available?
                    if (!isKnownFmt)
                    {
                        // Clears partial-packet state set by the first layout's scan, so that it
                        // does not skew the second layout's scan.
                        incomplete = false;

                        SetMTFormat(ZPort.SpiFormatVersion.SPI_VER2);
                        while (PacketFound())
                        {
                            packets.Add(GetPacket());
                        }
                    }

                    // notify we found a format.
                    if (isKnownFmt)
                    {
                        if (OnFmtFoundHandler != null)
                        {
                            OnFmtFoundHandler(spiVersion);
                        }
                    }
                }
            }
            return packets;
        }

        private void UpdateBuffer(byte[] newData, int totalNeeded)
        {
            if (dataBfr.Length < totalNeeded)
            {
                byte[] tmpArr = new byte[totalCnt];
                Array.Copy(dataBfr, tmpArr, totalCnt);

                dataBfr = new byte[totalNeeded];
                Array.Copy(tmpArr, dataBfr, totalCnt);
            }

            Array.Copy(newData, 0, dataBfr, totalCnt, newData.Length);
            totalCnt += newData.Length;
        }

        //This function finds the existance of a packet (which starts with a 0xfe) and MIN_PACKET_LEN + the packet loaded payload count it also checks that the FCS is ok
        //and returns the boolean flag.
        private bool PacketFound()
        {
            int start = 0;
            bool found = false;
            bool stopScan = false;

            //are we in a packet, if we are we need to see that we don't roll over and miss packet and
            // get out of whack.
            if (incomplete && (DateTime.Now.Subtract(hdrTS).TotalMilliseconds > MAX_PACKET_WAIT))
            {
                // After the timeout, scanning starts one byte later, skipping the stale header so
                // later bytes can be searched.
                if ((currPacketLen - totalCnt) > MIN_PACKET_LEN)
                {
                    //we started packet but timed out so go from here
                    //already did the scan and won't find our match.
                    start++;
                }
            }

            // while there are bytes to process
            while (!stopScan)
            {
                // we have enough to read next packet header
                if ((totalCnt - start) >= MIN_PACKET_LEN && totalCnt > 0)
                {
                    // header found
                    if (dataBfr[start] == hdrVal)
                    {
                        hdrTS = DateTime.Now;

                        // Total frame length is the payload count plus the 5 fixed bytes, e.g.
                        // count 3 gives 8.
                        currPacketLen = dataBfr[start + payloadCntLoc] + MIN_PACKET_LEN;

                        // Only the bytes from the header on belong to this packet.
                        if (currPacketLen <= totalCnt - start)
                        {
                            //take from after header to before FCS and calc
                            if (CalculateFCS(dataBfr, start + DATA_START_INDEX,  currPacketLen - PACKET_WRAPPER_SIZE) == dataBfr[start + currPacketLen -1])
                            {
                                found = true;
                                stopScan = true;
                                if (!isKnownFmt)
                                {
                                    isKnownFmt = true;
                                }
                            }

                            // Reached on both a good and a bad FCS; on a bad one the loop moves to
                            // the next byte.
                            incomplete = false; //<--invalid fcs
                        }
                        else
                        {
                            //have header but not complete packet
                            //stay out here, it could be we have some valid packets after
                            stopScan = true;

                            //we are incomplete
                            incomplete = true;
                        }
                    }
                }
                else
                {
                    //not enough bytes left in buffer 
                    //leave and the rest should be in the next packet
                    stopScan = true;

                    //we are not incomplete (should be a new packet)
                    incomplete = false;
                }
                if (!stopScan)
                {
                    start++;
                }
            }

            // if there is a packet start clean the bytes and move 
            // the data over
            if (start > 0 && isKnownFmt)
            {
                Array.Copy(dataBfr, start, dataBfr, 0, totalCnt - start);
                totalCnt = totalCnt - start;
            }

            return found;
        }

        //this function removes the packet at the start of the buffer and returns it without header and FCS.
        private byte[] GetPacket()
        {
            //skipped header, cmdId (2 bytes), payload byte, payload, fcs
            int packetLen = MIN_PACKET_LEN + dataBfr[payloadCntLoc];
            byte[] newData = new byte[packetLen - PACKET_WRAPPER_SIZE];
            Array.Copy(dataBfr, DATA_START_INDEX, newData, 0, newData.Length);

            totalCnt -= packetLen;
            // Shifts the remaining bytes to the front; the buffer keeps its size, and only
            // totalCnt shrinks.
            Array.Copy(dataBfr, packetLen, dataBfr, 0, totalCnt);

            return newData;
        }
    }
}
