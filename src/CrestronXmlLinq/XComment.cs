/*
 * Wraps a System.Xml.Linq comment node: the public constructor creates a new one, the internal one
 * adopts an existing one, and Value reads and writes its text.
 */
namespace Crestron.SimplSharp.CrestronXmlLinq
{
    using Crestron.SimplSharp;                          				// For Basic SIMPL# Classes
    using Crestron.SimplSharpCustomAttributes;

    public class XComment : XNode
    {
        public XComment(string value)
        {
            try
            {
                _xobject = new System.Xml.Linq.XComment(value);
            }
            catch (System.Exception ex)
            {
                string log = string.Format("Unable to create an XComment obj");
                if (InitialParametersClass.IsShowExtraEnabled)
                    ErrorLog.Exception(log, ex);
                throw;
            }
        }

		/// <summary>
		/// Stores the given node itself rather than a copy, so edits through this wrapper show up
		/// in whatever tree holds that node.
		/// </summary>
		internal XComment(System.Xml.Linq.XComment com) {
			_xobject = com;
		}

		public string Value {
			get {
			return ((System.Xml.Linq.XComment)_xobject).Value;
			} 
			set {
				((System.Xml.Linq.XComment)_xobject).Value = value;
			}
		}

    }
}
