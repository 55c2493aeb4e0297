/*
 * Classes that XmlSerializer maps to and from XML for language labels, picture themes and card
 * grid layouts.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

#region Language

public class Label
{ //a unity-friendly serializable class fot the xml language file
	[XmlAttribute("for")]
	public string attributeTo;

	[XmlAttribute("key")]
	public string key = "";

	[XmlText]
	public string value;
}

#endregion

#region Themes

public class Theme
{ //register a picture theme
	[XmlAttribute("key")]
	public string key;

	[XmlAttribute("premium")]
	public int premium;

	/// <summary>
	/// XmlSerializer still writes public fields without attributes, such as this one, as child
	/// elements; -1 stays when the element is absent.
	/// </summary>
	public int customId = -1;

	public string customLabel = "";
	public int customPicNextId;

	[XmlArray("Pictures")]
	[XmlArrayItem("Picture", typeof(Picture))]
	public List<Picture> pictures;
}

#endregion

#region Config
public class Config
{
	/// <summary>
	/// Reads a CardConfigs element holding one CardConfig per layout, each with Nb, Rows and
	/// Columns children.
	/// </summary>
	[XmlArray("CardConfigs"), XmlArrayItem("CardConfig", typeof(CardConfig))]
	public List<CardConfig> cardConfigs;
}

public class CardConfig
{
	[XmlElement("Nb")]
	public int nb;
	[XmlElement("Rows")]
	public int rows;
	[XmlElement("Columns")]
	public int columns;
}

#endregion
