using Crestron.SimplSharp.CrestronXml;
using System;
using System.Xml;
using Crestron.SimplSharp;

namespace Crestron.SimplSharp.CrestronXml
{
    public class XmlText : XmlCharacterData
    {
        internal XmlText(System.Xml.XmlText text)
        {
            this._xmlnode = text;
        }

        protected internal XmlText(string strData, XmlDocument doc)
        {
            try
            {
                System.Reflection.ConstructorInfo _constructorInfo =
                    typeof(System.Xml.XmlText).GetConstructor(System.Reflection.BindingFlags.NonPublic |
                                                       System.Reflection.BindingFlags.Instance,
                                                        null, new Type[] { typeof(System.String), typeof(System.Xml.XmlDocument) }, null);

                if (_constructorInfo != null)
                {
                    this._xmlnode = (System.Xml.XmlText)_constructorInfo.Invoke(new object[] { strData, doc._xmlnode });
                }
                else
                {
                    throw new System.ArgumentException("Unable to create the XmlText with the specified string and XmlDocument");
                }
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create the XmlText with the specified string and XmlDocument");
            }
		}
        public override string LocalName
        {
            get
            {
                return this._xmlnode.LocalName;
            }
        }

        public override string Name
        {
            get
            {
                return this._xmlnode.Name;
            }
        }

        public override Crestron.SimplSharp.CrestronXml.XmlNodeType NodeType
        {
            get
            {
                return (Crestron.SimplSharp.CrestronXml.XmlNodeType)this._xmlnode.NodeType;
            }
        }

        public override XmlNode ParentNode
        {
            get
            {
                return RetrieveCorrectWrapper(this._xmlnode.ParentNode);
            }
        }

        public override string Value
        {
            get
            {
                return this._xmlnode.Value;
            }
            set
            {
                this._xmlnode.Value = value;
            }
        }

        public override XmlNode CloneNode(bool deep)
        {
            return RetrieveCorrectWrapper(this._xmlnode.CloneNode(deep));
        }

        public override void WriteContentTo(XmlWriter w)
        {
            try
            {
                if (w == null)
                {
                    throw new System.ArgumentNullException("w", "value cannot be null");
                }
                this._xmlnode.WriteContentTo(w._writer);
            }
            catch (System.Exception exception)
            {
                throw exception.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }

        public override void WriteTo(XmlWriter w)
        {
            try
            {
                if (w == null)
                {
                    throw new System.ArgumentNullException("w", "value cannot be null");
                }
                this._xmlnode.WriteTo(w._writer);
            }
            catch (System.Exception exception)
            {
                throw exception.LogAndProcessException("Unable to write to the XmlWriter");
            }
        }
    }
    public class XmlNodeChangedEventArgs : EventArgs
    {
        private System.Xml.XmlNodeChangedEventArgs _nodeChangedEventArgs;

        internal XmlNodeChangedEventArgs(System.Xml.XmlNodeChangedEventArgs args)
        {
            _nodeChangedEventArgs = args;
        }

        public XmlNodeChangedEventArgs(XmlNode node, XmlNode oldParent, XmlNode newParent, string oldValue, string newValue, XmlNodeChangedAction action)
        {
            var nodeObj = node != null ? node._xmlnode : null;
            var oldParentObj = oldParent != null ? oldParent._xmlnode : null;
            var newParentObj = newParent != null ? newParent._xmlnode : null;

            _nodeChangedEventArgs = new System.Xml.XmlNodeChangedEventArgs(nodeObj, oldParentObj, newParentObj, oldValue, newValue, action);
        }

        public XmlNodeChangedAction Action
        {
            get { return _nodeChangedEventArgs.Action ; }
        }

        public XmlNode NewParent
        {
            get { return XmlNode.RetrieveCorrectWrapper(_nodeChangedEventArgs.NewParent); }
        }

        public string NewValue
        {
            get { return _nodeChangedEventArgs.NewValue; }
        }

        public XmlNode Node
        {
            get { return XmlNode.RetrieveCorrectWrapper(_nodeChangedEventArgs.Node); }
        }

        public XmlNode OldParent
        {
            get { return XmlNode.RetrieveCorrectWrapper(_nodeChangedEventArgs.OldParent); }
        }

        public string OldValue
        {
            get { return _nodeChangedEventArgs.OldValue; }
        }
    }
}

namespace Crestron.SimplSharp
{
	//
	// Summary:
	//     The exception that is thrown when there is an XML parse error.
	[Serializable]
	public class XmlException : Exception
	{
		//
		// Summary:
		//     Gets the line number indicating where the error occurred.
		//
		// Returns:
		//     The line number indicating where the error occurred.
		public int LineNumber { get; private set; }
		//
		// Summary:
		//     Gets the line position indicating where the error occurred.
		//
		// Returns:
		//     The line position indicating where the error occurred.
		public int LinePosition { get; private set; }

		//
		// Summary:
		//     Initializes a new instance of the XmlException class.
		public XmlException()
		{
		}

		//
		// Summary:
		//     Initializes a new instance of the XmlException class with a specified
		//     error message.
		//
		// Parameters:
		//   message:
		//     The error description.
		public XmlException(string message)
			: base(message)
		{
		}

		//
		// Summary:
		//     Initializes a new instance of the XmlException class with the specified
		//     message and inner exception.
		//
		// Parameters:
		//   message:
		//     The error description.
		//
		//   inner:
		//     The inner exception, if any.
		public XmlException(string message, Exception inner)
			: base(message, inner)
		{
		}

		//
		// Summary:
		//     Initializes a new instance of the XmlException class with the specified
		//     message, inner exception, line number, and line position.
		//
		// Parameters:
		//   message:
		//     The error description.
		//
		//   inner:
		//     The inner exception, if any.
		//
		//   lineNumber:
		//     The line number indicating where the error occurred.
		//
		//   linePosition:
		//     The line position indicating where the error occurred.
		public XmlException(string message, Exception inner, int lineNumber, int linePosition)
			: base(message, inner)
		{
			LineNumber = lineNumber;
			LinePosition = linePosition;
		}

        internal XmlException(System.Xml.XmlException ex)
            : this(ex.Message, ex.InnerException, ex.LineNumber, ex.LinePosition)
        {
        }
	}
}
