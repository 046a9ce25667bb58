using System;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// A general purpose Configuration item capable of storing any type
	/// of object via it's Value property.  Keep in mind if the value is not
	/// serializable it will fail to be stored.
	/// </summary>
	[Serializable]
    public class ConfigurationItemString : ConfigurationItem
	{		
		#region Data Protected

		/// <summary>
		/// The string contained in the configuration item
		/// </summary>
		protected	string	stringContent;

		#endregion

		/// <summary>
		/// Needed by Activator.CreateInstance in Load.
		/// </summary>
		public ConfigurationItemString()
		{
		}


		/// <summary>
		/// Create a new instance of ConfigurationItemString.
		/// </summary>
		/// <param name="name">The name of the configuraiton item to create.</param>
		/// <param name="userId">The userID for which the configuraiton applies, null if it's a global setting.</param>
		public ConfigurationItemString(string name, string userId) : base(name, userId)
		{
		}


		/// <summary>
		/// The native string value of the configuration item.
		/// </summary>
		/// <element name="StringValue" type="System.String" />
		public	string	StringValue		
		{	
			get {	return	stringContent;	}	
			set	{	stringContent = value;	}
		}


		/// <summary>
		/// Initialize the entry from an XmlElement.
		/// </summary>
		/// <param name="el">The XmlElement to initialize the object from.</param>
		public override void	FromXmlElement(XmlElement el)
		{
			// InnerText joins all descendant text, so nested markup in the value is flattened.
			this.stringContent	=	el.InnerText;
		}

		/// <summary>
		/// Serialize the object into an XmlElement representation.
		/// </summary>
		/// <param name="doc">The XmLDocument to use in serialziation.</param>
		/// <returns>The XmlElement to be used in serialization.</returns>
		public override	XmlElement	ToXmlElement(XmlDocument doc)
		{
			XmlElement o = doc.CreateElement("value");
			// Null content writes an empty element, which reads back as an empty string.
			o.InnerText = this.stringContent;
			return	o;
		}

	}//End class ConfigurationItemString
}
