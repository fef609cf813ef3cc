/*
 * Tag ids for the discovery reply's tag-length-value records; getTagData compares each record's
 * one-byte tag against these values.
 */
namespace ZalroVo.protocols
{
    public enum TagBaseProtocol
    {
        TAG_NULL = 0x00,
        TAG_SERVER_NAME = 0x01,
        TAG_VERSION = 0x02,
        TAG_DATE = 0x03,
        TAG_TIME = 0x04,
        TAG_IP_ADDRESS = 0x05,
        TAG_GATEWAY = 0x06,
        TAG_SUBNET_MASK = 0x07,
        TAG_DHCP = 0x08,
        TAG_WORKGROUP = 0x09,
        TAG_PASSWORD = 0x0A,
        TAG_ADMIN_NAME = 0x0b,
        TAG_MAC_ADDRESS = 0x0C,
        TAG_DISK_NUMBER = 0x0D,
        TAG_REBOOT = 0x10,
        TAG_NEW_PROTOCOL = 0x11,
        TAG_PPPOE_USER = 0x12,
        TAG_PPPOE_PASSWORD = 0x13,
        TAG_PPTP_IP = 0x14,
        TAG_PPTP_USER = 0x15,
        TAG_PPTP_PASSWORD = 0x16,
        
        TAG_LAN_IP_ADDRESS = 0x17,
        TAG_LAN_GATEWAY = 0x18,
        TAG_LAN_SUBNET_MASK = 0x19,
        TAG_LAN_DHCP = 0x1A,
        TAG_LAN_MAC_ADDRESS = 0x1B,
        TAG_LAN_DHCP_SERVER = 0x1C,
        TAG_LAN_DHCP_START = 0x1D,
        TAR_LAN_DHCP_END = 0x1E,
        TAG_IS_CONFIGURED = 0x20,
        TAG_MODEL_NAME = 0x28,
        TAG_DNS1 = 0x2B,
        TAG_DNS2 = 0x2C,
        /// <summary>
        /// Read as a four-byte little-endian integer into RemoteNAS.AdminWebPort.
        /// </summary>
        TAG_PORT_NUMBER = 0x35,
        TAG_NAS_DISPLAY_MODEL_NAME = 0x49,

        // extension tag
        TAG_EXTENSION = 0xCA,

        /// <summary>
        /// Values above 0xFF cannot fit a one-byte tag, so they are found only inside a
        /// TAG_EXTENSION (0xCA) record, whose data begins with a four-byte little-endian id.
        /// </summary>
        TAG_EXT_WEBPORT_NUMBER = 0x105, // HttpPort
        TAG_EXT_SECURE_WEBPORT_NUMBER = 0x106, // HttpsPort
        TAG_EXT_SECURE_ADMINPORT_NUMBER = 0x107,
        TAG_EXT_MYCLOUDNAS_NAME = 0x228,
        TAG_EXT_EXTERNAL_IP_ADDRESS = 0x229,
        TAG_EXT_DDNS_HOST = 0x22A,

    }
}
