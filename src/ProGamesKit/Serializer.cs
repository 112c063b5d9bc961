// ProGamesKit: XML serialization of game data (vehicle parts, level files, level headers, stored arrays).
using System.IO;
using System.Xml.Serialization;

namespace ProGamesKit
{
	public static class Serializer
	{
		public static string Serialize<T>(T value)
		{
			StringWriter writer = new StringWriter();
			new XmlSerializer(typeof(T)).Serialize(writer, value);
			return writer.ToString();
		}

		public static T Deserialize<T>(string text)
		{
			return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(text));
		}
	}
}
