/*
 * Finds NAS devices on the local network by UDP broadcast and decodes their replies. SendMessage
 * builds a fixed 16-byte query, binds the socket to the search port and broadcasts the query to
 * that same port; each datagram that then arrives goes to SocketOnMessageReceived. That handler
 * skips the 16-byte header and pulls values out of the tag-length-value records through
 * getTagData, getTagDataInt, getMacAddress and ComposeFwVersion, with DataTag and ExtDataTag each
 * parsing one record. Replies that carry a server name become a RemoteNAS inside a ResponseCTX
 * passed to the constructor's callback, and StopSearch disposes the socket to end the search.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Windows.Storage.Streams;
using Windows.Networking.Sockets;
using Windows.Networking;
using ZalroVo.protocols;
using System.Net;
using System.Net.Sockets;

namespace ZalroVo.Search
{
    /// <summary>
    /// the structure of base data tag
    /// </summary>
    public class DataTag
    {
        /// <summary>
        /// A record is one tag byte, one length byte, then that many data bytes.
        /// </summary>
        public byte tagId;
        public byte len;
        /// <summary>
        /// Always 512 bytes after construction, so any one-byte length fits; bytes past len stay
        /// zero.
        /// </summary>
        public byte[] tagData=null;

        public DataTag(byte[] data)
        {
            tagData = new byte[512];
            dataTagParse(data);
        }

        private bool dataTagParse(byte[] data)
        {
            this.tagId = data[0];
            this.len = data[1];
            // Needs data to hold at least 2 + len bytes; for example 01 03 4E 41 53 gives tag 1,
            // length 3 and three data bytes.
            Array.Copy(data, 2, tagData, 0, this.len);
            return true;
        }

        /// <summary>
        /// get tag
        /// </summary>
        /// <returns></returns>
        public int getTag()
        {
            return Convert.ToInt32(this.tagId);
        }

        /// <summary>
        /// get length
        /// </summary>
        /// <returns></returns>
        public int getLen()
        {
            return Convert.ToInt32(this.len);
        }

        public byte[] getTagData()
        {
            return this.tagData;
        }

    }


    /// <summary>
    /// the structure of extension tag
    /// </summary>
    public class ExtDataTag
    {
        public int extTagId;
        public byte extLen;
        /// <summary>
        /// 512 bytes, enough for any one-byte extLen.
        /// </summary>
        public byte[] extTagData=new byte[512];

        public ExtDataTag(byte[] data)
        {
            extDataTagParse(data);
        }

        private bool extDataTagParse(byte[] data)
        {

            byte[] b = new byte[4];
            Array.Copy(data, 0, b, 0, b.Length);

            // The id is the first four bytes read little-endian, the length is byte 4 and data
            // starts at byte 5; for example 05 01 00 00 04 gives id 0x105 with four data bytes.
            this.extTagId = ServiceRequest.byteArrayToInt(b, 0);
            this.extLen = data[4];
            Array.Copy(data, 5, extTagData, 0, this.extLen);
            
            return true;
        }

        /// <summary>
        /// get tag
        /// </summary>
        /// <returns></returns>
        public int getTag()
        {
            return Convert.ToInt32(this.extTagId);
        }

        /// <summary>
        /// get length
        /// </summary>
        /// <returns></returns>
        public int getLen()
        {
            return Convert.ToInt32(this.extLen);
        }

        /// <summary>
        /// get value
        /// </summary>
        /// <returns></returns>
        public byte[] getTagData()
        {
            return this.extTagData;
        }
    }

    /// <summary>
    /// Do the request service for search all devices.
    /// </summary>
    public class ServiceRequest
    {
        /// <summary>
        /// Created with the object and disposed by StopSearch; a disposed socket cannot be reused,
        /// so each new search needs a new ServiceRequest.
        /// </summary>
        private DatagramSocket socket = new DatagramSocket();

        protected AsyncSearchResponseCallback UdpAsyncResponseCallback;
        protected Object UISender;

        /// <summary>
        /// Constructor of ServiceRequess
        /// </summary>
        /// <param name="sender">Who is the sender</param>
        /// <param name="responseCallback">The callback function for controller.</param>
        public ServiceRequest(Object sender, AsyncSearchResponseCallback responseCallback)
        {
            this.UISender = sender;
            this.UdpAsyncResponseCallback = responseCallback;
        }

        public void StopSearch()
        {
            if (this.socket != null)
            {
                this.socket.Dispose();
            }
        }


        /// <summary>
        /// Being async void, it returns to the caller at its first await, and errors from binding
        /// or sending are not reported back to the caller.
        /// </summary>
        public async void  SendMessage(int port)
        {
            // Eight-byte preamble: six zero chars followed by 'C' and 'l'.
            char[] ckCmdPacket = new char[8];
            ckCmdPacket[6] = 'C';
            ckCmdPacket[7] = 'l';

            Byte[] packetBytes = new Byte[16];
            int packetPos = 0;
            int num = 0;
            string hexText = string.Empty;

            foreach (char b in ckCmdPacket)
            {
                if (b == '\0')
                    packetBytes[packetPos++] = 0;
                else
                {
                    num = Convert.ToInt32(b);
                    // Formatting to hex and parsing back gives the same number, so each char code
                    // is stored unchanged as one byte.
                    hexText = string.Format("{0:X}", num);
                    packetBytes[packetPos++] = (byte)Convert.ToInt32(hexText, 16);
                }
            } // foreach()

            FinderCmdHeader buf;
            buf.SeqNum = 0;
            buf.Cmd = 1;
            buf.Result = 0;
            buf.pad = 0;

            // Bytes 8 to 15 hold SeqNum, Cmd, Result and pad, two bytes each in BitConverter's
            // machine byte order; on little-endian systems this is 00 00 01 00 00 00 00 00.
            this.ConvertUshortToByteHex(ref packetBytes, ref packetPos, buf.SeqNum);
            this.ConvertUshortToByteHex(ref packetBytes, ref packetPos, buf.Cmd);
            this.ConvertUshortToByteHex(ref packetBytes, ref packetPos, buf.Result);
            this.ConvertUshortToByteHex(ref packetBytes, ref packetPos, buf.pad);

            // The handler is attached before binding, because DatagramSocket requires
            // MessageReceived to be set before a bind.
            this.socket.MessageReceived += this.SocketOnMessageReceived;

            // Binding first makes the query leave from this port, so replies sent back to it raise
            // MessageReceived.
            await this.socket.BindServiceNameAsync(port.ToString());

            // Sent to the limited broadcast address so every host on the local segment receives
            // it.
            using (var stream = await this.socket.GetOutputStreamAsync(
               new HostName(ProtocolDefine.DEVICE_BCCLIENT_ADDRESS),
               port.ToString()))
            {
                using (var writer = new DataWriter(stream))
                {
                    writer.WriteBytes(packetBytes);
                    await writer.StoreAsync();
                }
            }
        }

        private async void SocketOnMessageReceived(DatagramSocket sender,
            DatagramSocketMessageReceivedEventArgs args)
        {
            IInputStream inputStream = args.GetDataStream();
            System.IO.Stream inStream = System.IO.WindowsRuntimeStreamExtensions.AsStreamForRead(inputStream, ProtocolDefine.MAX_PACKET_BUFFER_SIZE);

            String packetText = String.Empty;
            int bufLen = 0;
            int len = 0;
            byte zero = 0;

            // Latin-1 maps each byte 0-255 to one char and back, so the text round trip restores
            // the exact datagram bytes.
            using (var reader = new System.IO.StreamReader(inStream, Encoding.Latin1, false))
            {
                packetText = await reader.ReadToEndAsync();
            }

            byte[] UdpRawData = Encoding.Latin1.GetBytes(packetText);

            ResponseCTX ctx = new ResponseCTX();
            ctx.RemoteNASInfo = new RemoteNAS();

            byte[] tagBuffer = new byte[ProtocolDefine.MAX_PACKET_BUFFER_SIZE];

            byte[] dataBuf = new byte[8];
            // Datagrams shorter than eight bytes are dropped without a callback.
            if (UdpRawData.Length < dataBuf.Length)
                return;
            Array.Copy(UdpRawData, 0, dataBuf, 0, dataBuf.Length);
            String checkMAC = System.Text.Encoding.UTF8.GetString(dataBuf, 0, dataBuf.Length);
            ctx.RemoteNASInfo.ActiveMACValue = checkMAC;
            ctx.RemoteNASInfo.IPAddress = args.RemoteAddress.CanonicalName;

            // Port tags that are absent come back as 0.
            int adminLanPort = this.getTagDataInt(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_PORT_NUMBER);
            ctx.RemoteNASInfo.AdminWebPort = adminLanPort;

            int LanPort = this.getTagDataInt(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_EXT_WEBPORT_NUMBER);
            ctx.RemoteNASInfo.WebServerPort = LanPort;

            Array.Clear(tagBuffer, 0, tagBuffer.Length);
            this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_SERVER_NAME, tagBuffer, tagBuffer.Length);
            // Strings end at the first zero byte. The buffer is cleared first, so a shorter value
            // is not followed by bytes left from the previous tag, and a missing tag yields an
            // empty string.
            bufLen = Array.IndexOf(tagBuffer, zero);
            string ServerName = Encoding.UTF8.GetString(tagBuffer, 0, bufLen);
            ctx.RemoteNASInfo.ServerName = ServerName;

            // Only replies naming a server are decoded further and reported; the callback is never
            // called for the others.
            if (ServerName != String.Empty)
            {
                int isConfigures = this.getTagDataInt(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_IS_CONFIGURED);
                if (isConfigures != 0)
                    ctx.RemoteNASInfo.IsConfigures = true;
                else
                    ctx.RemoteNASInfo.IsConfigures = false;

                Array.Clear(tagBuffer, 0, tagBuffer.Length);
                this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_EXT_DDNS_HOST, tagBuffer, tagBuffer.Length);
                bufLen = Array.IndexOf(tagBuffer, zero);
                string DDNS = Encoding.UTF8.GetString(tagBuffer, 0, bufLen);
                ctx.RemoteNASInfo.DDNS = DDNS;

                Array.Clear(tagBuffer, 0, tagBuffer.Length);
                this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_NAS_DISPLAY_MODEL_NAME, tagBuffer, tagBuffer.Length);
                bufLen = Array.IndexOf(tagBuffer, zero);
                string DisplayModelName = Encoding.UTF8.GetString(tagBuffer, 0, bufLen);
                ctx.RemoteNASInfo.DisplayModelName = DisplayModelName;

                Array.Clear(tagBuffer, 0, tagBuffer.Length);
                string nasFwVersion = String.Empty;
                len = this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_VERSION, tagBuffer, tagBuffer.Length);
                // The version is formatted only when the tag was found; a zero length gives an
                // empty string.
                nasFwVersion = len > 0 ? this.ComposeFwVersion(len, tagBuffer) : String.Empty;
                ctx.RemoteNASInfo.Version = nasFwVersion;

                Array.Clear(tagBuffer, 0, tagBuffer.Length);
                this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_WORKGROUP, tagBuffer, tagBuffer.Length);
                bufLen = Array.IndexOf(tagBuffer, zero);
                string Group = Encoding.UTF8.GetString(tagBuffer, 0, bufLen);
                ctx.RemoteNASInfo.Group = Group;

                string MACAddress = this.getMacAddress(UdpRawData);
                ctx.RemoteNASInfo.MACAddress = MACAddress;

                int securePortNum = this.getTagDataInt(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_EXT_SECURE_WEBPORT_NUMBER);
                ctx.RemoteNASInfo.SecureWebServerPort = securePortNum;

                int adminSecurePort = this.getTagDataInt(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_EXT_SECURE_ADMINPORT_NUMBER);
                ctx.RemoteNASInfo.SecureAdminWebPort = adminSecurePort;

                Array.Clear(tagBuffer, 0, tagBuffer.Length);
                this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_EXT_MYCLOUDNAS_NAME, tagBuffer, tagBuffer.Length);
                bufLen = Array.IndexOf(tagBuffer, zero);
                string MyCloudNAS = Encoding.UTF8.GetString(tagBuffer, 0, bufLen);
                ctx.RemoteNASInfo.MyCloudNas = MyCloudNAS;

                Array.Clear(tagBuffer, 0, tagBuffer.Length);
                string externalIPAddress = String.Empty;
                this.getTagData(UdpRawData, UdpRawData.Length, (int)TagBaseProtocol.TAG_EXT_EXTERNAL_IP_ADDRESS, tagBuffer, tagBuffer.Length);
                // Any non-zero byte among the four means an address is present; for example C0 A8
                // 01 0A becomes 192.168.1.10.
                if ((tagBuffer[0] != 0x00 || tagBuffer[1] != 0x00 || tagBuffer[2] != 0x00) || (tagBuffer[3] != 0x00))
                {
                    externalIPAddress = String.Format("{0}.{1}.{2}.{3}", tagBuffer[0], tagBuffer[1], tagBuffer[2], tagBuffer[3]);
                }
                ctx.RemoteNASInfo.ExternalAddress = externalIPAddress;

                // ExtData gives the callback a reference to this ServiceRequest.
                ctx.ExtData = this;
                this.UdpAsyncResponseCallback(ctx);
            }
        }

        /// <summary>
        /// Walks the records after the 16-byte header and copies the first record whose tag matches
        /// tag_id into tagBuf. It returns the number of bytes copied, capped at tagBufLen, or 0
        /// when nothing matches. Ids above 0xFF never equal a one-byte tag, so they are found only
        /// inside TAG_EXTENSION records.
        /// </summary>
        private int getTagData(byte[] buf, int bufLen, int tag_id, byte[] tagBuf, int tagBufLen)
        {
            // the first 16 bytes are reserved by the protocol.
            byte[] tempData = new byte[bufLen];
            for (int i = 16; i < bufLen; )
            {
                // Moves the rest of the packet, from offset i on, to the front of tempData so
                // DataTag can parse it at index 0.
                System.Array.Copy(buf, i, tempData, 0, tempData.Length - i);

                DataTag dt = new DataTag(tempData);

                if (dt.getTag() == tag_id)
                {
                    int retLen = dt.getLen();
                    if (retLen > tagBufLen)
                        retLen = tagBufLen;
                    Array.Copy(dt.tagData, 0, tagBuf, 0, retLen);
                    return retLen;
                }
                else if (dt.getTag() == (int)TagBaseProtocol.TAG_EXTENSION)
                {
                    ExtDataTag edt = new ExtDataTag(dt.getTagData());
                    // For example the record CA 09 05 01 00 00 04 50 00 00 00 holds extension id
                    // 0x105 with data 50 00 00 00, which getTagDataInt turns into 80.
                    if (tag_id > 0xFF && edt.getTag() == tag_id)
                    {
                        int retLen = edt.getLen();
                        if (retLen > tagBufLen)
                            retLen = tagBufLen;
                        Array.Copy(edt.extTagData, 0, tagBuf, 0, retLen);
                        return retLen;
                    }
                }

                // Each step advances at least two bytes, so the loop ends even on zero-length
                // records; an extension record that does not match is skipped whole.
                i = i + dt.getLen() + 2; // tag 1 byte, length 1 byte, data

            }

            return 0;
        }

        /// <summary>
        /// get the integer data from the payload buffer.
        /// </summary>
        /// <param name="buf">the buffer have the response from nas.</param>
        /// <param name="bufLen">the length of the response buffer.</param>
        /// <param name="tag_id">the tag we want to have.</param>
        /// <returns></returns>
        private int getTagDataInt(byte[] buf, int bufLen, int tag_id)
        {
            // A fresh zeroed buffer, so a tag shorter than four bytes is padded with zeros before
            // conversion.
            var tagBuffer = new byte[bufLen];
            int retLen = this.getTagData(buf, bufLen, tag_id, tagBuffer, tagBuffer.Length);
            if (retLen > 0)
            {
                // Always reads four bytes little-endian, whatever the tag length; for example data
                // 90 1F gives 0x1F90 = 8080.
                int tagDataInt = ServiceRequest.byteArrayToInt(tagBuffer, 0);
                return tagDataInt;
            }
            else
            {
                // A missing or zero-length tag reads as 0.
                return 0;
            }
        }

        /// <summary>
        /// convert byte array to integer value.
        /// </summary>
        /// <param name="b">the buffer </param>
        /// <param name="offset">the offset</param>
        /// <returns>integer value of byte array</returns>
        public static int byteArrayToInt(byte[] b, int offset)
        {
            // Little-endian, with b[offset] as the lowest byte; for example 90 1F 00 00 gives 144
            // + (31 << 8) = 8080. A top byte of 0x80 or more makes the result negative, and four
            // bytes must exist from offset.
            int value = 0;
            for (int i = 0; i < 4; i++)
            {
                int shift = i * 8;
                value += (b[i + offset] & 0x000000FF) << shift;
            }
            return value;
        }

        private void ConvertUshortToByteHex(ref byte[] outputByteArray, ref int bytePos,
            UInt16 finderHeader)
        {
            // Writes both bytes of the value at bytePos and advances it by two; the order is
            // BitConverter's, which follows the machine.
            byte[] tempFinderHeader = BitConverter.GetBytes(finderHeader);
            foreach (byte finderHeaderTmp in tempFinderHeader) {

                if (finderHeaderTmp == 0)
                {
                    outputByteArray[bytePos] = 0;
                }
                else
                {
                    // Hex formatting then parsing yields the same byte, so the stored value is
                    // unchanged.
                    String tempString = String.Format("{0:X}", finderHeaderTmp);
                    outputByteArray[bytePos] = (byte)Convert.ToInt32(tempString, 16);
                }
                bytePos++;

            } // foreach(finderHeaderTmp)
        }

        private string getMacAddress(byte[] buf)
        {
            byte[] tagBuffer = new byte[ProtocolDefine.MAX_PACKET_BUFFER_SIZE];
            System.Text.StringBuilder MACAddress = new System.Text.StringBuilder();
            int retLen = this.getTagData(buf, buf.Length, (int)TagBaseProtocol.TAG_MAC_ADDRESS, tagBuffer, tagBuffer.Length);
            if (retLen > 0)
            {
                // Formats the first six bytes as lowercase two-digit hex with no separators; for
                // example 02 11 22 33 44 55 gives 021122334455.
                for (int i = 0; i < 6; i++)
                {
                    MACAddress.Append(String.Format("{0:x2}", tagBuffer[i]));
                }
            }
            return MACAddress.ToString();
        }

        private string ComposeFwVersion(int len, byte[] buf)
        {
            // The high nibble of buf[0] is the major number and the low nibble the minor; any
            // following bytes used are appended as single characters.
            string nasFwVersion = String.Empty;
            const int BASE_PROTOCOL_VERSION_SIZE = 8;
            const int BETA_PROTOCOL_VERSION_MARK = 0xFE;

            // With an eight-byte tag and 0xFE in buf[1], the result is major.minor.c with c taken
            // from buf[2]; otherwise buf[1] and buf[2] follow the minor digit, so 23 30 35 gives
            // 2.305.
            if (len == BASE_PROTOCOL_VERSION_SIZE)
            {
                // 3 bytes form the release version, and 1 byte for beta version
                if (buf[1] == BETA_PROTOCOL_VERSION_MARK)
                    nasFwVersion = String.Format("{0}.{1}.{2}", buf[0] >> 4, buf[0] & 0x0F,
                        System.Text.Encoding.UTF8.GetString(buf,2,1));
                else
                    nasFwVersion = String.Format("{0}.{1}{2}{3}", buf[0] >> 4, buf[0] & 0x0F,
                        System.Text.Encoding.UTF8.GetString(buf,1,1), System.Text.Encoding.UTF8.GetString(buf,2,1));
            }
            else
            {
                // 2 bytes form the release version, and 1 byte for beta version
                if (buf[1] == BETA_PROTOCOL_VERSION_MARK)
                {
                    // 0xFE in buf[1] leaves just major.minor, so 12 FE gives 1.2.
                    nasFwVersion = String.Format("{0}.{1}",
                        buf[0] >> 4, buf[0] & 0x0F);
                }
                else {
                    // Otherwise buf[1] is appended as a character, so 12 34 gives 1.24.
                    nasFwVersion = String.Format("{0}.{1}{2}",
                        buf[0] >> 4, buf[0] & 0x0F, System.Text.Encoding.UTF8.GetString(buf,1,1));
                }
            }
            return nasFwVersion;
        }

        /// <summary>
        /// Field order matches the packet: after the eight preamble bytes, SendMessage writes
        /// SeqNum, Cmd, Result and pad, two bytes each.
        /// </summary>
        private struct FinderCmdHeader
        {
            public byte[] Preamble;
            public ushort SeqNum;
            public ushort Cmd;
            public ushort Result;
            public ushort pad;
        }
    }

}
