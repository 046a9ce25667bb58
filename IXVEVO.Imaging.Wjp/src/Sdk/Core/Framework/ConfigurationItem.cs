using System;
using System.Xml;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
	/// <summary>
	/// Abstract configuration item
	/// </summary>
	[Serializable]
	public abstract class ConfigurationItem
	{
		#region Fields protected

		/// <summary>
		/// The name of the XML attribute used to store the configuration item name.
		/// </summary>
		protected string nameProperty;

		/// <summary>
		/// The name of the XML attribute used to store the configuration item user id.
		/// </summary>
		protected string userIDProperty;

		#endregion


		/// <summary>
		/// All derived classes must be able to conver themselves into and out of their
		/// native values in an XML document.  The XmlDocument is provided for the creation
		/// of the XML document.  The element should be attached to the document but not the item
		/// being serialzed!
		/// </summary>
		/// <param name="doc">The document to use when creating the element.</param>
		public	abstract	XmlElement	ToXmlElement(XmlDocument doc);

		/// <summary>
		/// All derived classes must be able to conver themselves into and out of their
		/// native values in an XML document.
		/// </summary>
		/// <param name="el">The element from which to initialize the item.</param>
		public  abstract  void  FromXmlElement(XmlElement el);

		/// <summary>
		/// Used by Activator.CreateInstance in Load; name and user are filled in afterwards from
		/// the XML.
		/// </summary>
		protected ConfigurationItem()
		{
		}

		/// <summary>
		/// A protected constructor so that derived classes can initialize the parent's members
		/// </summary>
		/// <param name="name"></param>
		/// <param name="userId"></param>
		protected ConfigurationItem(string name, string userId)
		{
			nameProperty = name;
			userIDProperty = userId;
		}


		/// <summary>
		/// Get the type name of the configured object
		/// </summary>
		/// <element name="TypeName" type="System.String" />
		public string	TypeName	{	get {	return	this.GetType().ToString();	}	}


		/// <summary>
		/// The name of the configuration property that is being configured.
		/// </summary>
		/// <element name="Name" type="System.String" />
		public	string	Name	
		{ 
			get	{	return nameProperty;	}	
			set {	nameProperty = value;}

		}


		/// <summary>
		/// Get a key suitable for use in the access of the CompositeFramework.
		/// </summary>
		/// <returns>A key suitable for Composite Framework access.</returns>
        public string Key
		{
			get
			{
				// Computed on each read, so changing Name or UserID changes the key; an item in
				// the settings table must not be renamed while stored.
				return	ConfigurationItem.CreateKey(this.Name, this.UserID);
			}
		}

		/// <summary>
		/// Create a key for the provided Item's name and userId.
		/// </summary>
		/// <param name="itemName">the name of the config item (e.g. CommunityName)</param>
		/// <param name="itemUserId">the user id</param>
		/// <returns>the key computed from the name and userid (e.g. CommunityName::userid)</returns>
		public static string CreateKey( string itemName, string itemUserId)
		{
			// Only null means global; an empty user ID still gives "name::".
			if( itemUserId == null)
			{
				return itemName;
			}

			// For example, name "Community" and user "bob" give "Community::bob".
			return itemName + "::" + itemUserId;
		}


		/// <summary>
		/// The user id if this configuration item is for a particular user.
		/// </summary>
		/// <element name="UserId" type="System.String" />
		public	string	UserID	
		{ 
			get	{	return userIDProperty;	}
			set {	userIDProperty = value;	}

		}


		/// <summary>
		/// Convert the item into an XmlElement represengint the serialized object
		/// </summary>
		/// <param name="doc">The XmlDocument that houses the resultant XmlElement.</param>
		/// <returns>The XmlElement consisting of the type name and the property value.</returns>
		public	XmlElement	ToPropertyXmlElement(XmlDocument doc)
		{
			// Written as "property" with a name attribute, a "type" child and a "value" child, the
			// shape Load reads back.
			XmlElement myElem = doc.CreateElement("property");
			myElem.SetAttribute("name", this.Name);

			XmlElement typeElem = doc.CreateElement("type");
			// Writes the full type name so Load can find the type again.
			typeElem.InnerText = this.TypeName;
			XmlElement valueElem = this.ToXmlElement(doc);

			// if the userid is null, this is not a user specific configuration item
			if( this.UserID != null)
			{
				// The user is stored on the value element, which is where FromPropertyXmlElement
				// reads it.
				valueElem.SetAttribute("user", UserID);
			}

			myElem.AppendChild(typeElem);
			myElem.AppendChild(valueElem);

			return myElem;
		}

		
		/// <summary>
		/// Intialize the Item's name, Type, from an XmlElement.
		/// </summary>
		/// <param name="el">The element to initialize the object with.</param>
		public	void	FromPropertyXmlElement(XmlElement el)
		{
			this.Name	=	el.GetAttribute("name");

            // With several value elements, each one overwrites the last, so the final value and
            // its user win.
            foreach (XmlElement propertyEl in el.GetElementsByTagName("value"))
            {
                this.FromXmlElement(propertyEl);

                if (propertyEl.HasAttribute("user"))
                {
                    UserID = propertyEl.GetAttribute("user");
                }
                else
                {
                    // A value with no user attribute clears any user set by an earlier value.
                    UserID = null;
                }
            }
		}//End method FromPropertyXmlElement
	}//End class ConfigurationItem
}
