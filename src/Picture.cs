/*
 * Orders pictures by ordinal comparison of a key stored as XML element text.
 */
using System.Xml.Serialization;

public class Picture : System.IComparable<Picture>
{
	public int CompareTo(Picture other)
	{
		if (other == null)
		{
			return 1;
		}
		return string.CompareOrdinal(key, other.key);
	}

	[XmlText]
	public string key;
}
