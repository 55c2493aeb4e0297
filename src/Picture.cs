using System.Xml.Serialization;

public class Picture : System.IComparable<Picture>
{
	public int CompareTo(Picture other)
	{
		bool flag = other == null;
		int result;
		if (flag)
		{
			result = 1;
		}
		else
		{
			result = string.CompareOrdinal(key, other.key);
		}
		return result;
	}

	[XmlTextAttribute]
	public string key;
}
