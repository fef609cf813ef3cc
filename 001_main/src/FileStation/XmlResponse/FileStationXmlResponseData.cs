/*
 * Maps a QDocRoot XML reply onto classes so XmlSerializer can read the firmware version string.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace QtsHttp.FileStation.XmlResponse
{	
	[XmlRootAttribute("QDocRoot")]
	public class GetFirmewareVerionResponse
	{
		[XmlElement("firmware")] public Firmware firmware;
	}
	
	public class Firmware
	{
		public string version;
	}
}
