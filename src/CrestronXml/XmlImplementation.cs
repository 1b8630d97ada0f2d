using System;
using Crestron.SimplSharp.CrestronIO;

namespace Crestron.SimplSharp.CrestronXml
{
	/// <summary>
	/// XmlImplementation class provides ability to get an XmlDocument
	/// object as well as check if a particular feature is supported.
	/// </summary>
	public class XmlImplementation
	{
		/// <summary>
		/// Internal member which maintains reference to System.Xml.XmlImplementation obj
		/// </summary>
		internal System.Xml.XmlImplementation _xmlImplementation;

		#region Constructors
		/// <summary>
		/// Public default constructor
		/// </summary>
		public XmlImplementation() { _xmlImplementation = new System.Xml.XmlImplementation(); }
		/// <summary>
		/// Convert XmlImplementation to System.Xml.XmlImplementation
		/// </summary>
		internal XmlImplementation(System.Xml.XmlImplementation node)
		{
			_xmlImplementation = node;
		}
		/// <summary>
		/// Constructor which uses an XmlNameTable.
		/// </summary>
		/// <param name="nametable"> XmlNameTable instance to be used.</param>
		public XmlImplementation(XmlNameTable nametable) 
		{
			System.Xml.XmlNameTable nameTable = (nametable != null) ? nametable._nametable : null;
			_xmlImplementation = new System.Xml.XmlImplementation(nameTable);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Create a new XmlDocument object
		/// </summary>
		/// <returns> XmlDocument </returns>
		public virtual XmlDocument CreateDocument()
		{
			return new XmlDocument(_xmlImplementation.CreateDocument());
		}
		/// <summary>
		/// Test if the DOM implementation implements a specific feature
		/// </summary>
		/// <param name="strFeature"> The package name of the features</param>
		/// <param name="strVersion"> Version number of the package name </param>
		/// <returns> true if the current implementation implements the feature </returns>
		public bool HasFeature(string strFeature,string strVersion)
		{
			return _xmlImplementation.HasFeature(strFeature, strVersion);
		}
		#endregion
	}	

}
