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
    public class ConfigurationItemElement : ConfigurationItem
	{
		#region Data Protected

		//This is a reference to the XmlElement context that may exist in memory
		//if a ConfigurationItem is read from file, this will be an XmlElement
		[NonSerialized]
        protected XmlElement theElement;

		#endregion

        /// <summary>
        /// Needed by Activator.CreateInstance in Load.
        /// </summary>
        public ConfigurationItemElement()
        {
        }

		/// <summary>
		/// Reference to the XmlElement that is contained in the underlying context of the
		/// ConfigurationItem.
		/// </summary>
		/// <element name="Element" type="System.Xml.XmlElement" />
		public XmlElement Element
		{
			get {	return theElement;	}
			set {	theElement = value;	}
		}


		/// <summary>
		/// Initialize the entry from an XmlElement.
		/// </summary>
		/// <param name="el">The XmlElement to initialize the object from.</param>
		public override void	FromXmlElement(XmlElement el)
		{
			// Keeps only the first child node of the value; the cast throws when that child is
			// text or a comment, and the caller logs and skips the item.
			this.theElement	=	(XmlElement) el.FirstChild;
		}

		/// <summary>
		/// Serialize the object into an XmlElement representation.
		/// </summary>
		/// <param name="doc">The XmLDocument to use in serialziation.</param>
		/// <returns>The XmlElement to be used in serialization.</returns>
		public override XmlElement ToXmlElement(XmlDocument doc)
		{
			XmlElement e = doc.CreateElement("value");
			// ImportNode copies the element into the target document, so the stored element is
			// never moved out of its own document.
			e.AppendChild( doc.ImportNode( theElement, true ) );
			return e;
		}

	}//End class ConfigurationItemElement

}
