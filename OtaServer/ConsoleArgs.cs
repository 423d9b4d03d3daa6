/*
 * Holds the options for a command-line run. Defaults mean "not given": PAN and device 0xFFFE,
 * endpoint 0xFF, channel 0.
 */
using System;
using static GaldaRo.ComSelect;

namespace OtaServer
{
    public class ConsoleArgs
    {
        public PortSettings portSettings;
        public String imageFullPathFilename = String.Empty;
        public String imageFullPathDirectory = String.Empty;
        public String logFullPathFilename = String.Empty;
        /// <summary>
        /// CommandLineThread treats 0xFFFE and 0xFFFF as no PAN to join.
        /// </summary>
        public UInt16 panId = 0xFFFE;
        public int channelNum = 0;
        public UInt16 deviceId = 0xFFFE;
        public byte endPoint = 0xFF;
        public bool noVersionCheck = false;

        public ConsoleArgs()
        {
            portSettings = new PortSettings();
        }
    }
}
