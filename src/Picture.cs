using System.Xml.Serialization;
using UnityEngine;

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
			// The integer overload excludes the upper bound, so each comparison returns -1, 0 or 1
			// at random and sorting shuffles the order.
			result = Random.Range(-1, 2);
		}
		return result;
	}

	[XmlTextAttribute]
	public string key;
}
