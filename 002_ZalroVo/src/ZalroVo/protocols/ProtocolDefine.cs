/*
 * Static discovery settings: receive buffer size, and the UDP port and broadcast address used by
 * searches.
 */
namespace ZalroVo.protocols
{
   public class ProtocolDefine
    {
        public ProtocolDefine()
        {            
        }      
      
        public static int MAX_PACKET_BUFFER_SIZE = 1024;
        public static int DEVICE_BCCLIENT_PORT = 8097;
        public static string DEVICE_BCCLIENT_ADDRESS = "255.255.255.255";

    }
}
