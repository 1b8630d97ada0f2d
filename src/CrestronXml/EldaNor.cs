/*
 * Exposes XML namespace management, string atomization tables and parser context settings. Each
 * class holds one System.Xml object and forwards its members to it. A namespace manager built from
 * a name table is created over that table's inner System.Xml name table, so both share the same
 * atomized strings. A parser context unwraps the table and manager it is given and wraps them
 * again when they are read back. Equality and hashing in every class depend only on which inner
 * System.Xml instance is held. Some calls catch failures and route them through
 * LogAndProcessException; the rest let System.Xml exceptions pass unchanged.
 */
using System;
using System.Xml; //Required to wrap the original class

namespace Crestron.SimplSharp.CrestronXml
{
    /// <summary>
    /// Manages name tables and resolving namespaces and prefixes for XML strings
    /// </summary>
    public class XmlNamespaceManager : IXmlNamespaceResolver, System.Collections.IEnumerable
    {
        /// <summary>
        /// Every member forwards to this inner manager. The equality operators, Equals and
        /// GetHashCode all depend on which instance it is, not on its contents.
        /// </summary>
        internal System.Xml.XmlNamespaceManager _nsManager;
        /// <summary>
        /// Holds the wrapper table passed to the public constructor, and the NameTable property
        /// returns it. The internal constructor never sets it, so it stays null for instances
        /// created that way.
        /// </summary>
        internal XmlNameTable _nametable;

        /// <summary>
        /// Wraps an existing System.Xml manager without copying its bindings, so scopes pushed or
        /// namespaces added here change that same shared manager. XmlParserContext.NamespaceManager
        /// uses this constructor to hand out its manager.
        /// </summary>
        internal XmlNamespaceManager(System.Xml.XmlNamespaceManager namespacemanager)
        {
            _nsManager = namespacemanager;
        }

        /// <summary>
        /// This is the constructor for XmlNamespaceManager class
        /// </summary>
        /// <param name="table">A table that stores and maps the arrays</param>
        public XmlNamespaceManager(XmlNameTable table)
        {
            // The check comes before table._nametable is read, so a null argument gives an
            // ArgumentNullException naming the parameter rather than a NullReferenceException.
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }
            // Builds the inner manager on the table's inner System.Xml name table. Prefixes and
            // URIs the manager atomizes are then the same string instances that Add on the wrapper
            // table returns, and a parser context built with this table and manager sees one
            // shared table.
            _nsManager = new System.Xml.XmlNamespaceManager(table._nametable);
            _nametable = table;
        }

        //
        // Properties
        //
        /// <summary>
        /// Returns the current default namespace
        /// </summary>
        public virtual string DefaultNamespace
        {
            get
            {
                // Read live from the inner manager, so it reflects the latest AddNamespace,
                // PushScope and PopScope calls rather than a value fixed at construction.
                return _nsManager.DefaultNamespace;
            }
        }


        /// <summary>
        /// Returns the XmlNameTable for this XmlNamespace
        /// </summary>
        public virtual XmlNameTable NameTable
        {
            get
            {
                // Returns the same wrapper object given to the constructor, never a new one. It is
                // null when this instance came from the internal constructor.
                return _nametable;
            }
        }

        /// <summary>
        /// Adds a prefix to the list of available namespaces to be searched
        /// </summary>
        /// <param name="prefix">The prefix to be added to the list of searchable namespaces</param>
        /// <param name="uri">Universal Resource Identifier (URI) addressing the location of the prefix to be added</param>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.OutOfMemoryException">Thrown when insufficient memory</exception>
        public virtual void AddNamespace(string prefix, string uri)
        {
            // The binding goes into the current scope and lasts until the PopScope that matches
            // the latest PushScope. System.Xml rejects null arguments and misuse of the reserved
            // xml and xmlns prefixes with an exception.
            try
            {
                _nsManager.AddNamespace(prefix, uri);
            }
            catch (System.Exception ex)
            {
                // The caught exception is passed to LogAndProcessException with a fixed message,
                // and whatever it returns is thrown instead of the System.Xml exception. The
                // message does not include the prefix or URI.
                throw ex.LogAndProcessException("Unable to add the specified namespace");
            }
        }

        /// <summary>
        /// Supports a simple iteration over this namespace
        /// </summary>
        /// <returns>An Enumerator object to iterate over this namespace</returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            // Hands back the inner manager's enumerator unchanged. It yields the prefix strings
            // currently bound, and there is no try/catch here.
            return _nsManager.GetEnumerator();
        }

        /// <summary>
        /// Returns a list of namespaces which fall into the specified scope
        /// </summary>
        /// <param name="scope">Scope under which namespaces should be returned</param>
        /// <returns>An IDictionary object with a list of namespaces </returns>
        public virtual System.Collections.Generic.IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
        {
            // The scope value is passed through without conversion. With Local, only the bindings
            // added since the last PushScope are returned; with All, the outer scopes are included
            // too.
            return _nsManager.GetNamespacesInScope(scope);
        }

        /// <summary>
        /// Returns a boolean value indicating whether the prefix defines a namespace
        /// </summary>
        /// <param name="prefix">The prefix to look for</param>
        /// <returns>A boolean value indicating whether the prefix defines a namespace</returns>
        public virtual bool HasNamespace(string prefix)
        {
            // Only the current scope is checked. For example, after AddNamespace("a", u) and then
            // PushScope, HasNamespace("a") is false while LookupNamespace("a") still returns u.
            return _nsManager.HasNamespace(prefix);
        }

        /// <summary>
        /// Searches in the XmlNameTable for the string and returns URI or the namespace that matches it
        /// </summary>
        /// <param name="prefix">Namespace prefix to search for</param>
        /// <returns>The Universal Resource Identifier (URI) where the prefix exists</returns>
        public virtual string LookupNamespace(string prefix)
        {
            // Searches from the innermost scope outward and returns the first URI bound to the
            // prefix. It returns null when no scope binds it.
            return _nsManager.LookupNamespace(prefix);
        }

        /// <summary>
        /// Looks up the current prefix based on the URI identifier
        /// </summary>
        /// <param name="uri">Universal Resource Identifier (URI) to look up</param>
        /// <returns>The prefix defined by the URI</returns>
        public virtual string LookupPrefix(string uri)
        {
            // The reverse of LookupNamespace: finds a prefix currently bound to the URI, or
            // returns null when none is.
            return _nsManager.LookupPrefix(uri);
        }

        /// <summary>
        /// Removes all the namespaces that were added in the current scope
        /// </summary>
        /// <returns>Returns a boolean flag indicating whether operation was successful</returns>
        public virtual bool PopScope()
        {
            // Discards every binding added since the matching PushScope. It returns false when
            // there is no pushed scope left to remove, so each call should pair with an earlier
            // PushScope.
            return _nsManager.PopScope();
        }

        /// <summary>
        /// Pushes a new namespace scope on the namespace stack
        /// </summary>
        public virtual void PushScope()
        {
            // Bindings added after this call land in the new scope and are dropped by the next
            // PopScope. Bindings in outer scopes stay visible to LookupNamespace.
            _nsManager.PushScope();
        }

        /// <summary>
        /// Removes the prefix from the list of searchable namespaces
        /// </summary>
        /// <param name="prefix">Namespace prefix to be removed</param>
        /// <param name="uri">Universal Resource Identifier (URI) that the prefix identify</param>
        public virtual void RemoveNamespace(string prefix, string uri)
        {
            try
            {
                // Removes the binding only when both the prefix and the URI match it. A prefix
                // bound to a different URI is left in place.
                _nsManager.RemoveNamespace(prefix, uri);
            }
            catch (System.Exception ex)
            {
                // Failures such as a null argument go through LogAndProcessException in the same
                // way as in AddNamespace.
                throw ex.LogAndProcessException("Unable to remove the specified namespace");
            }
        }

        #region Operator Methods

        /// <summary>
        /// == (Equal) operator
        /// </summary>
        /// <param name="left">XmlNamespaceManager left handside class</param>
        /// <param name="right">XmlNamespaceManager right handside class</param>
        /// <returns>True or false based on whether left and right are same</returns>
        public static bool operator ==(XmlNamespaceManager left, XmlNamespaceManager right)
        {
            // A null wrapper maps to a null inner manager, so two nulls compare equal and null
            // against a non-null wrapper compares unequal. ReferenceEquals is used so this
            // operator does not call itself.
            System.Xml.XmlNamespaceManager leftManager = object.ReferenceEquals(left, null) ? null : left._nsManager;
            System.Xml.XmlNamespaceManager rightManager = object.ReferenceEquals(right, null) ? null : right._nsManager;

            // Two distinct wrappers over the same inner manager compare equal. For example,
            // ctx.NamespaceManager == ctx.NamespaceManager is true even though the getter builds a
            // new wrapper on each call.
            return object.ReferenceEquals(leftManager, rightManager);
        }

        /// <summary>
        /// != (Not equal) operator
        /// </summary>
        /// <param name="obj1">XmlNamespaceManager left handside class</param>
        /// <param name="obj2">XmlNamespaceManager right handside class</param>
        /// <returns>True or false based on whether obj1 and obj2 are same</returns>
        public static bool operator !=(XmlNamespaceManager obj1, XmlNamespaceManager obj2)
        {
            // Defined as the negation of == so the two operators can never disagree.
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Returns a hash code for the current Object</returns>
        public override int GetHashCode()
        {
            // Takes the inner manager's hash code, so wrappers that Equals treats as equal hash
            // alike, as Dictionary and HashSet keys need.
            return _nsManager.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object
        /// </summary>
        /// <param name="obj">The Object to compare the current object with</param>
        /// <returns>Returns whether the specified Object is equal to the current Object</returns>
        public override bool Equals(object obj)
        {
            // Same rule as the == operator. It returns false for null or for any other type, and
            // it does not compare the NameTable wrappers.
            return obj is XmlNamespaceManager && object.ReferenceEquals(_nsManager, ((XmlNamespaceManager)obj)._nsManager);
        }

        #endregion
    }

    /// <summary>
    /// Atomizing string table that the namespace manager and parser context share by unwrapping its
    /// inner System.Xml table. The protected constructor means only derived types create instances,
    /// and each starts with its own empty System.Xml.NameTable. Add stores a string and returns its
    /// single shared instance; Get only looks one up. Equality and hashing follow the inner table's
    /// identity, as in the other classes here.
    /// </summary>
    public abstract class XmlNameTable
    {
        /// <summary>
        /// Internal so XmlNamespaceManager and XmlParserContext can pass the inner table straight
        /// to System.Xml constructors.
        /// </summary>
        internal System.Xml.XmlNameTable _nametable;

        protected XmlNameTable()
        {
            // A fresh table per instance, so a string added to one table is not found by Get on
            // another.
            _nametable = new System.Xml.NameTable();
        }

        /// <summary>
        /// Atomizes string.
        /// </summary>
        /// <param name="array">Input string to be atomized</param>
        /// <returns>Atomized String</returns>
        public virtual string Add(string array)
        {
            try
            {
                // If an equal string was added before, the stored instance is returned instead of
                // the argument. For example, two calls of Add("item") return the same object, so
                // callers can then compare names by reference.
                return _nametable.Add(array);
            }
            catch (System.Exception ex)
            {
                // A failure, such as from a null argument, is passed to LogAndProcessException,
                // and the exception it returns is thrown.
                throw ex.LogAndProcessException("Unable to add to the XmlNameTable");

            }
        }

        /// <summary>
        /// Atomizes string.
        /// </summary>
        /// <param name="array">Input char Array to be atomized</param>
        /// <param name="offset">Input Offset</param>
        /// <param name="length">Length of the string</param>
        /// <returns>Atomized String</returns>
        public virtual string Add(char[] array, int offset, int length)
        {
            try
            {
                // Atomizes the characters array[offset] through array[offset + length - 1]. For
                // example, with "abcdef" as the array, offset 2 and length 3 atomize "cde" and
                // return the same instance as Add("cde"). A range outside the array fails and is
                // logged.
                return _nametable.Add(array, offset, length);
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to add to the XmlNameTable");

            }
        }

        /// <summary>
        /// Gets an atomized string from the XmlNameTable
        /// </summary>
        /// <param name="array">Input String</param>
        /// <returns>Atomized String</returns>
        public virtual string Get(string array)
        {
            try
            {
                // Only looks up and never adds. It returns null when the string was not atomized
                // in this table before.
                return _nametable.Get(array);
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to get atomized string from the XmlNameTable");

            }
        }

        /// <summary>
        /// Gets an atomized string from the XmlNameTable
        /// </summary>
        /// <param name="array">Input char Array</param>
        /// <param name="offset">Input Offset</param>
        /// <param name="length">Length of the string</param>
        /// <returns>Atomized String</returns>
        public virtual string Get(char[] array, int offset, int length)
        {
            try
            {
                // Uses the same range rule as the char-array Add. For example, offset 2 and length
                // 3 over "abcdef" look up "cde" and return null if it was never added.
                return _nametable.Get(array, offset, length);
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to get atomized string from the XmlNameTable");

            }
        }

        #region Operator Methods

        /// <summary>
        /// == (Equal) operator
        /// </summary>
        /// <param name="left">XmlNameTable left handside class</param>
        /// <param name="right">XmlNameTable right handside class</param>
        /// <returns>True or false based on whether left and right are same</returns>
        public static bool operator ==(XmlNameTable left, XmlNameTable right)
        {
            // A null wrapper maps to a null inner table, so two nulls are equal and null against a
            // non-null wrapper is not.
            System.Xml.XmlNameTable leftTable = object.ReferenceEquals(left, null) ? null : left._nametable;
            System.Xml.XmlNameTable rightTable = object.ReferenceEquals(right, null) ? null : right._nametable;

            // Wrappers are equal only when they hold the very same System.Xml table. Two tables
            // with identical contents still compare unequal.
            return object.ReferenceEquals(leftTable, rightTable);
        }

        /// <summary>
        /// != (Not equal) operator
        /// </summary>
        /// <param name="obj1">XmlNameTable left handside class</param>
        /// <param name="obj2">XmlNameTable left handside class</param>
        /// <returns>True or false based on whether obj1 and obj2 are same</returns>
        public static bool operator !=(XmlNameTable obj1, XmlNameTable obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Returns a hash code for the current Object</returns>
        public override int GetHashCode()
        {
            // Takes the inner table's hash code so equal wrappers hash the same, matching Equals.
            return _nametable.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object
        /// </summary>
        /// <param name="obj">The Object to compare the current object with</param>
        /// <returns>Returns whether the specified Object is equal to the current Object</returns>
        public override bool Equals(object obj)
        {
            // The same identity rule as ==. It returns false for null and for objects of other
            // types.
            return obj is XmlNameTable && object.ReferenceEquals(_nametable, ((XmlNameTable)obj)._nametable);
        }

        #endregion

    }


    /// <summary>
    /// This class is the constructor for the XmlParserContext
    /// The XmlParserContext defines the parsing context
    /// </summary>
    public class XmlParserContext
    {
        /// <summary>
        /// Every property reads and writes this one inner context directly, and nothing is cached
        /// here, so changes made through it show at once.
        /// </summary>
        internal System.Xml.XmlParserContext _parsercontext;

        /// <summary>
        /// This is the constructor for the XmlParserContext class
        /// Creates a new instance of the XmlParserContext class
        /// </summary>
        /// <param name="nt">This object contains the atomized values of the strings in the XmlParserContext</param>
        /// <param name="mg">This object contains the namespaces needed defined for the XmlParserContext</param>
        /// <param name="docTypeName">This object represents the document type name of the XmlParserContext</param>
        /// <param name="publicId">This object represents the public identifier of the Document Type Definition (DTD)</param>
        /// <param name="systemId">This object represents the system identifier of the Document Type Definition (DTD)</param>
        /// <param name="internalSubset">This object represents the internal DTB subset for the XmlParserContext</param>
        /// <param name="baseURI">The base Universal Resource Identifier (URI) for the namespace</param>
        /// <param name="xmlLang">The Xml:Lang scope of attribute in the XmlParserContext</param> 
        /// <param name="space">The Xml:Space scope of attribute in the XmlParserContext</param>
        /// <param name="enc">The encoding type of the XmlParserContext</param>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.IOException">Thrown when I/O error occurs</exception>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.OutOfMemoryException">Thrown when insufficient memory</exception>
        public XmlParserContext(XmlNameTable nt, XmlNamespaceManager mg, string docTypeName, string publicId, string systemId, string internalSubset, string baseURI, string xmlLang, XmlSpace space, System.Text.Encoding enc)
        {
            try
            {
                // A null table or manager is passed on as null. System.Xml throws XmlException
                // when both are given but the manager was built on a different table, so pass the
                // table the manager was created with. The space value is converted by its numeric
                // value to the System.Xml enum.
                _parsercontext = new System.Xml.XmlParserContext(nt != null ? nt._nametable : null, mg != null ? mg._nsManager : null, docTypeName, publicId, systemId, internalSubset, baseURI, xmlLang, (System.Xml.XmlSpace)space, enc);
            }
            catch (System.Exception ex)
            {
                // Any constructor failure, including that table mismatch, is passed to
                // LogAndProcessException and the returned exception is thrown.
                throw ex.LogAndProcessException("Unable to create the XmlParserContext");
            }
        }

        /// <summary>
        /// This is the constructor for the XmlParserContext class, this variant does not need the 
        /// document type name, system id and public id as input
        /// </summary>
        /// <param name="nt">This object contains the atomized values of the strings in the XmlParserContext</param>
        /// <param name="mg">This object contains the namespaces needed defined for the XmlParserContext</param>
        /// <param name="xmlLang">The Xml:Lang scope of attribute in the XmlParserContext</param> 
        /// <param name="space">The Xml:Space scope of attribute in the XmlParserContext</param>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.IOException">Thrown when I/O error occurs</exception>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.OutOfMemoryException">Thrown when insufficient memory</exception>
        public XmlParserContext(XmlNameTable nt, XmlNamespaceManager mg, string xmlLang, XmlSpace space)
        {
            try
            {
                // Same unwrapping as the full constructor. The document type name, identifiers,
                // internal subset and base URI are left unset for the System.Xml context to
                // default.
                _parsercontext = new System.Xml.XmlParserContext(nt != null ? nt._nametable : null, mg != null ? mg._nsManager : null, xmlLang, (System.Xml.XmlSpace)space);
            }
            catch (System.Exception ex)
            {
                // Failures are logged and rethrown as in the full constructor.
                throw ex.LogAndProcessException("Unable to create the XmlParserContext");
            }

        }

        /// <summary>
        /// This is the constructor for the XmlParserContext class, this variant does not need the 
        /// document type name, system id and public id as input
        /// </summary>
        /// <param name="nt">This object contains the atomized values of the strings in the XmlParserContext</param>
        /// <param name="mg">This object contains the namespaces needed defined for the XmlParserContext</param>
        /// <param name="xmlLang">The Xml:Lang scope of attribute in the XmlParserContext</param> 
        /// <param name="space">The Xml:Space scope of attribute in the XmlParserContext</param>
        /// <param name="enc">The encoding type of the XmlParserContext</param>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.IOException">Thrown when I/O error occurs</exception>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.OutOfMemoryException">Thrown when insufficient memory</exception>
        public XmlParserContext(XmlNameTable nt, XmlNamespaceManager mg, string xmlLang, XmlSpace space, System.Text.Encoding enc)
        {
            try
            {
                // Same as the four-argument form, with the encoding also stored on the inner
                // context.
                _parsercontext = new System.Xml.XmlParserContext(nt != null ? nt._nametable : null, mg != null ? mg._nsManager : null, xmlLang, (System.Xml.XmlSpace)space, enc);
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create the XmlParserContext");
            }

        }

        /// <summary>
        /// This is the constructor for the XmlParserContext class, this variant does not need the
        /// encoding type as input
        /// </summary>
        /// <param name="nt">This object contains the atomized values of the strings in the XmlParserContext</param>
        /// <param name="mg">This object contains the namespaces needed defined for the XmlParserContext</param>
        /// <param name="docTypeName">This object represents the document type name of the XmlParserContext</param>
        /// <param name="publicId">This object represents the public identifier of the Document Type Definition (DTD)</param>
        /// <param name="systemId">This object represents the system identifier of the Document Type Definition (DTD)</param>
        /// <param name="internalSubset">This object represents the internal DTB subset for the XmlParserContext</param>
        /// <param name="baseURI">The base Universal Resource Identifier (URI) for the namespace</param>
        /// <param name="xmlLang">The Xml:Lang scope of attribute in the XmlParserContext</param> 
        /// <param name="space">The Xml:Space scope of attribute in the XmlParserContext</param>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.IOException">Thrown when I/O error occurs</exception>
        /// <exception cref="Crestron.SimplSharp.CrestronIO.OutOfMemoryException">Thrown when insufficient memory</exception>
        public XmlParserContext(XmlNameTable nt, XmlNamespaceManager mg, string docTypeName, string publicId, string systemId, string internalSubset, string baseURI, string xmlLang, XmlSpace space)
        {
            try
            {
                // Same as the full constructor without the encoding, which System.Xml leaves
                // unset.
                _parsercontext = new System.Xml.XmlParserContext(nt != null ? nt._nametable : null, mg != null ? mg._nsManager : null, docTypeName, publicId, systemId, internalSubset, baseURI, xmlLang, (System.Xml.XmlSpace)space);
            }
            catch (System.Exception ex)
            {
                throw ex.LogAndProcessException("Unable to create the XmlParserContext");
            }

        }

        //
        // Properties
        //
        /// <summary>
        /// Gets or sets the base URI for the XmlParserContext
        /// </summary>
        public string BaseURI
        {
            get
            {
                return _parsercontext.BaseURI;
            }
            set
            {
                // Written straight to the inner context with no check, so null or any string is
                // accepted here.
                _parsercontext.BaseURI = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the <DOCTYPE> name for the XmlParserContext
        /// </summary>
        public string DocTypeName
        {
            get
            {
                return _parsercontext.DocTypeName;
            }
            set
            {
                _parsercontext.DocTypeName = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the encoding attribute for the XmlParserContext
        /// </summary>
        /// 
        public System.Text.Encoding Encoding
        {
            get
            {
                return _parsercontext.Encoding;
            }
            set
            {
                // Stored as given; any check on it happens in System.Xml.
                _parsercontext.Encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the internal DTD subset for the XmlParserContext
        /// </summary>
        public string InternalSubset
        {
            get
            {
                return _parsercontext.InternalSubset;
            }
            set
            {
                _parsercontext.InternalSubset = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the XmlNamespaceManager that contains the scope namespaces for the XmlParserContext
        /// </summary>
        public XmlNamespaceManager NamespaceManager
        {
            get
            {
                // A context built with a null manager returns null here instead of a wrapper
                // around null.
                if (_parsercontext.NamespaceManager == null) { return null; }
                // Builds a new wrapper on every read, but == treats those wrappers as equal
                // because they share the inner manager. Its NameTable property returns null
                // because the internal constructor does not set it.
                return new XmlNamespaceManager(_parsercontext.NamespaceManager);
            }
            set
            {
                // Only the inner manager is stored, and later scope changes made through that
                // wrapper affect this context. A null value throws NullReferenceException when its
                // field is read.
                _parsercontext.NamespaceManager = value._nsManager;
            }
        }

        /// <summary>
        /// Gets or sets values for the XmlNameTable that contains the atomized values for the XmlParserContext
        /// </summary>
        public XmlNameTable NameTable
        {
            get
            {
                // Returns null rather than a wrapper around null when the context has no table.
                if (_parsercontext.NameTable == null) { return null; }
                // A new XmlNameTableImpl object is created on each read around the inner table
                // held by the context.
                return new XmlNameTableImpl(_parsercontext.NameTable);
            }
            set
            {
                // Stores the inner table of the given wrapper. A null value throws
                // NullReferenceException when its field is read.
                _parsercontext.NameTable = value._nametable;
            }
        }

        /// <summary>
        /// Gets or sets values for the public identifier for the XmlParserContext
        /// </summary>
        public string PublicId
        {
            get
            {
                return _parsercontext.PublicId;
            }
            set
            {
                _parsercontext.PublicId = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the system identifier for the XmlParserContext
        /// </summary>
        public string SystemId
        {
            get
            {
                return _parsercontext.SystemId;
            }
            set
            {
                _parsercontext.SystemId = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the Xml:Lang scope for the XmlParserContext
        /// </summary>
        public string XmlLang
        {
            get
            {
                return _parsercontext.XmlLang;
            }
            set
            {
                _parsercontext.XmlLang = value;
            }
        }

        /// <summary>
        /// Gets or sets values for the Xml:Space scope for the XmlParserContext
        /// </summary>
        public XmlSpace XmlSpace
        {
            get
            {
                // Converted by numeric value, so each System.Xml member maps to the XmlSpace
                // member with the same underlying number.
                return (XmlSpace)_parsercontext.XmlSpace;
            }
            set
            {
                // The same numeric conversion in the other direction. A value with no matching
                // System.Xml member is stored as that bare number.
                _parsercontext.XmlSpace = (System.Xml.XmlSpace)value;
            }
        }

        #region Operator Methods

        /// <summary>
        /// == (Equal) operator
        /// </summary>
        /// <param name="left">XmlParserContext left handside class</param>
        /// <param name="right">XmlParserContext right handside class</param>
        /// <returns>True or false based on whether left and right are same</returns>
        public static bool operator ==(XmlParserContext left, XmlParserContext right)
        {
            // A null wrapper maps to a null inner context, so two nulls compare equal and
            // ReferenceEquals keeps this operator from calling itself.
            System.Xml.XmlParserContext leftContext = object.ReferenceEquals(left, null) ? null : left._parsercontext;
            System.Xml.XmlParserContext rightContext = object.ReferenceEquals(right, null) ? null : right._parsercontext;

            // Equal only when both wrap the same System.Xml context. Two contexts built with
            // identical arguments compare unequal.
            return object.ReferenceEquals(leftContext, rightContext);
        }

        /// <summary>
        /// != (Not equal) operator
        /// </summary>
        /// <param name="obj1">XmlParserContext left handside class</param>
        /// <param name="obj2">XmlParserContext right handside class</param>
        /// <returns>True or false based on whether obj1 and obj2 are same</returns>
        public static bool operator !=(XmlParserContext obj1, XmlParserContext obj2)
        {
            return !(obj1 == obj2);
        }

        /// <summary>
        /// Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Returns a hash code for the current Object</returns>
        public override int GetHashCode()
        {
            // Uses the inner context's hash code, consistent with Equals and ==.
            return _parsercontext.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object
        /// </summary>
        /// <param name="obj">The Object to compare the current object with</param>
        /// <returns>Returns whether the specified Object is equal to the current Object</returns>
        public override bool Equals(object obj)
        {
            // Same identity rule as ==. It returns false for null and for other types.
            return obj is XmlParserContext && object.ReferenceEquals(_parsercontext, ((XmlParserContext)obj)._parsercontext);
        }

        #endregion

    }
}
