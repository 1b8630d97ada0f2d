using System;
namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Contains the common methods and properties for text manipulation. 
    /// </summary>
    public class XmlCharacterData : XmlLinkedNode
    {
        internal XmlCharacterData()
        {
        }
        internal XmlCharacterData(System.Xml.XmlCharacterData node)
        {
            _xmlnode = node;
        }
        /// <summary>
        /// Initializes a new instance of a XmlCharacterData
        /// </summary>
        protected internal XmlCharacterData(string data, XmlDocument doc)
        {
        }



        /// <summary>
        ///  Gets or sets the concatenated values of the node and all of its child nodes. 
        /// </summary>
        public override string InnerText
        {
            get
            {
                return _xmlnode.InnerText;
            }
            set
            {
                _xmlnode.InnerText = value;
            }
        }
        /// <summary>
        /// Gets or sets the text of the node. 
        /// </summary>
        public virtual string Data
        {
            get
            {
                return ((System.Xml.XmlCharacterData)_xmlnode).Data;
            }
            set
            {
                ((System.Xml.XmlCharacterData)_xmlnode).Data = value;
            }
        }
        /// <summary>
        /// Gets the length of the data, in characters. 
        /// </summary>
        public virtual int Length
        {
            get
            {
                return ((System.Xml.XmlCharacterData)_xmlnode).Length;
            }
        }

        /// <summary>
        ///  Gets or sets the value of the node. 
        /// </summary>
        public override string Value
        {
            get
            {
                return _xmlnode.Value;
            }
            set
            {
                _xmlnode.Value = value;
            }
        }




        /// <summary>
        ///  Concatinates the string specified to the end of the current node value. 
        /// </summary>
        public virtual void AppendData(string strData)
        {
            try
            {
                if (strData == null)
                {
                    throw new ArgumentNullException("strData", "Value cannot be null");
                }

                ((System.Xml.XmlCharacterData)_xmlnode).AppendData(strData);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to append the string '{0}'", strData); }
        }
        /// <summary>
        /// Removes a range of characters from the node. 
        /// </summary>
        public virtual void DeleteData(int offset, int count)
        {
            ((System.Xml.XmlCharacterData)_xmlnode).DeleteData(offset, count);
        }
        /// <summary>
        /// Inserts the string at the specified position of the current node value. 
        /// </summary>
        public virtual void InsertData(int offset, string strData)
        {
            try
            {
                if (strData == null)
                {
                    throw new ArgumentNullException("strData", "Value cannot be null");
                }

                ((System.Xml.XmlCharacterData)_xmlnode).InsertData(offset, strData);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to insert the string '{0}'", strData); }
        }
        /// <summary>
        /// Replaces the specified number of characters starting at the specified offset with the specified string.
        /// </summary>
        public virtual void ReplaceData(int offset, int count, string strData)
        {
            try
            {
                if (strData == null)
                {
                    throw new ArgumentNullException("strData", "Value cannot be null");
                }

                ((System.Xml.XmlCharacterData)_xmlnode).ReplaceData(offset, count, strData);
            }
            catch (Exception e) { throw e.LogAndProcessException("Unable to replace the specified string with '{0}'", strData); }
        }
        /// <summary>
        /// Returns a new string that is a substring of the current node value. 
        /// </summary>
        public virtual string Substring(int offset, int count)
        {
            return ((System.Xml.XmlCharacterData)_xmlnode).Substring(offset, count);
        }
    }
}
