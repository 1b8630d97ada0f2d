/*
 * Wraps a System.Xml.XmlWriter so that the platform's Stream, the platform's TextWriter, a file
 * path, a StringBuilder or another wrapper can serve as the output, and sends failures back
 * through one exception path. Each constructor builds the inner writer once and stores it in
 * _writer. The static Create overloads only forward to those constructors, and every property and
 * write method then delegates to that single inner writer. Calls must follow the ordering rules of
 * System.Xml.XmlWriter because each method passes straight through. Close or Dispose ends use of
 * the inner writer. Members with a try block catch any exception and throw the exception that
 * LogAndProcessException returns for a short message.
 */
using System;
using System.Xml;

namespace Crestron.SimplSharp.CrestronXml
{
/// <summary>
/// The class is not sealed and every operation is public virtual, so a subclass can replace any of
/// them. The members shown keep no state other than _writer.
/// </summary>
public class XmlWriter : IDisposable
{
    /// <summary>
    /// This is the inner writer that every member delegates to. It is internal, which lets the
    /// constructors that take another wrapper read writer._writer directly. A constructor sets it,
    /// and no code shown here assigns it again.
    /// </summary>
    internal System.Xml.XmlWriter _writer;

        /// <summary>
        /// This constructor leaves _writer null. Code that builds an instance this way must assign
        /// _writer before using any member. Otherwise the properties throw NullReferenceException
        /// directly, and the methods wrapped in try route that exception through
        /// LogAndProcessException.
        /// </summary>
        protected XmlWriter () {}
    public XmlWriter (Crestron.SimplSharp.CrestronIO.Stream fs)
    {
        try
        {
            // The null check sits inside the try block. A null fs therefore does not reach the
            // caller as a plain ArgumentNullException. It goes to LogAndProcessException like any
            // other failure, and the exception returned from that call is the one thrown.
            if(fs == null)
            {
                throw new ArgumentNullException("fs");
            }
            // Output goes to the wrapped stream's InternalStream with default settings. The inner
            // writer may buffer, so bytes can reach that stream only after Flush or Close.
            _writer = System.Xml.XmlWriter.Create (fs.InternalStream);
        }
        catch (Exception e)
        {
            // The {0} slot receives fs itself, which is null when the argument check above fails.
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}'", fs);
        }
    }
    public XmlWriter (Crestron.SimplSharp.CrestronIO.TextWriter tw)
    {
        try
        {
            if(tw == null)
            {
                throw new ArgumentNullException("tw");
            }
            // This follows the same pattern as the Stream constructor. Here the inner writer
            // produces characters for the TextWriter's InternalWriter, so the text encoding is
            // left to that writer.
            _writer = System.Xml.XmlWriter.Create (tw.InternalWriter);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}'", tw);
        }
    }

    /// <summary>
    /// Adopts an existing System.Xml writer as it is, with no null check. The new wrapper and any
    /// other holder of wr share one inner writer, so Close on this wrapper closes that shared
    /// object.
    /// </summary>
    internal XmlWriter (System.Xml.XmlWriter wr)
    {
        try
        {
            _writer = wr;
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}'", wr);
        }
    }

    public XmlWriter (Crestron.SimplSharp.CrestronIO.Stream fs, XmlWriterSettings settings)
    {
        try
        {
            if (fs == null)
            {
                throw new ArgumentNullException("fs");
            }
            // A null settings argument becomes null for System.Xml.XmlWriter.Create, which then
            // uses default settings. Otherwise the wrapper's inner _settings object is passed on.
            _writer = System.Xml.XmlWriter.Create (fs.InternalStream, settings == null ? null : settings._settings);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}' and settings.", fs);
        }
    }
        
    public XmlWriter (Crestron.SimplSharp.CrestronIO.TextWriter tw, XmlWriterSettings settings)
    {
        try
        {
            if (tw == null)
            {
                throw new ArgumentNullException("tw");
            }
            // Settings follow the same null rule as the Stream overload, and output goes to the
            // TextWriter's InternalWriter.
            _writer = System.Xml.XmlWriter.Create (tw.InternalWriter, settings == null ? null : settings._settings);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}' and settings.", tw);
        }
    }

    public XmlWriter (string fileName)
    {
        try
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            // CreateDirAndCheckFile takes fileName by ref. The path that Create receives on the
            // next line, and that any error message shows, is therefore the value after this call,
            // which may differ from the caller's string. FileMode.Create is the mode this call is
            // given.
            Crestron.SimplSharp.CrestronIO.FileStream.CreateDirAndCheckFile (ref fileName, System.IO.FileMode.Create);
            // When given a path, the inner writer opens the file itself. Close or Dispose on this
            // wrapper is what releases that file.
            _writer = System.Xml.XmlWriter.Create (fileName);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}'", fileName);
        }
    }

    public XmlWriter (System.Text.StringBuilder builder)
    {
        try
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            // Characters build up in builder. The caller reads them back from the same
            // StringBuilder, after Flush or Close if the inner writer has buffered output.
            _writer = System.Xml.XmlWriter.Create (builder);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}'", builder);
        }
    }

    public XmlWriter (string fileName, XmlWriterSettings settings)
    {
        try
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }
            // fileName is rewritten by ref in the same way as in the single-argument file
            // constructor, before the settings are applied.
            Crestron.SimplSharp.CrestronIO.FileStream.CreateDirAndCheckFile (ref fileName, System.IO.FileMode.Create);
            _writer = System.Xml.XmlWriter.Create (fileName, settings == null ? null : settings._settings);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}' and settings.", fileName);
        }
    }

    public XmlWriter (System.Text.StringBuilder builder, XmlWriterSettings settings)
    {
        try
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            // Settings resolve under the same null rule as the other overloads that take settings.
            _writer = System.Xml.XmlWriter.Create (builder, settings == null ? null : settings._settings);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}' and settings.", builder);
        }
    }

    public XmlWriter (XmlWriter writer)
    {
        try
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // Builds a new System.Xml writer layered on the other wrapper's inner writer. Output
            // written here passes through writer._writer to its destination, so both wrappers
            // drive the same underlying output.
            _writer = System.Xml.XmlWriter.Create (writer._writer);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}'", writer);
        }
    }

    public XmlWriter (XmlWriter writer, XmlWriterSettings settings)
    {
        try
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // Uses the same layering as the constructor above, with settings resolved by the usual
            // null rule.
            _writer = System.Xml.XmlWriter.Create (writer._writer, settings == null ? null : settings._settings);
        }
        catch (Exception e)
        {
            throw e.LogAndProcessException ("Unable to create xmlWriter for '{0}' and settings.", writer);
        }
    }

        /// <summary>
        /// Reports the inner writer's state directly. The four properties have no try block, so any
        /// exception, including NullReferenceException when _writer is null, reaches the caller
        /// unchanged.
        /// </summary>
        public virtual WriteState WriteState
        { 
            get{return this._writer.WriteState; }
        }

        public virtual XmlWriterSettings Settings
        {
            get
            {
                // Each read builds a new XmlWriterSettings wrapper around the inner writer's
                // settings, so two reads return different wrapper instances. Null comes back when
                // the inner writer exposes no settings.
                return this._writer.Settings != null ? new XmlWriterSettings (this._writer.Settings) : null;
            }
        }

        public virtual string XmlLang
        {
            get
            {
                return this._writer.XmlLang;
            }
        }

        public virtual XmlSpace XmlSpace
        {
            get
            {
                return this._writer.XmlSpace;
            }
        }

        public virtual void Close() 
        {
            try
            {
                // For the file-path constructors, this also closes the file that the inner writer
                // opened.
                this._writer.Close();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to Close");
            }
        }

        /// <summary>
        /// None of the Create overloads adds logic. Each calls the constructor with the same
        /// arguments, so null checks, settings handling and exception routing are those of the
        /// matching constructor.
        /// </summary>
        public static XmlWriter Create(Crestron.SimplSharp.CrestronIO.Stream fs)
        {
            return new XmlWriter(fs);
        }

        public static XmlWriter Create(Crestron.SimplSharp.CrestronIO.Stream fs, XmlWriterSettings set)
        {
            return new XmlWriter(fs, set);
        }

        public static XmlWriter Create(Crestron.SimplSharp.CrestronIO.TextWriter tw)
        {
            return new XmlWriter(tw);
        }

        public static XmlWriter Create(Crestron.SimplSharp.CrestronIO.TextWriter tw, XmlWriterSettings set)
        {
            return new XmlWriter(tw, set);
        }

        public static XmlWriter Create(string fileName)
        {
            return new XmlWriter (fileName);
        }

        public static XmlWriter Create(System.Text.StringBuilder builder)
        {
            return new XmlWriter (builder);
        }

        /// <summary>
        /// Returns a new wrapper layered over writer's inner writer, not writer itself.
        /// </summary>
        public static XmlWriter Create(XmlWriter writer)
        {
            return new XmlWriter (writer);
        }

        public static XmlWriter Create(string fileName, XmlWriterSettings settings)
        {
            return new XmlWriter (fileName, settings);
        }

        public static XmlWriter Create(System.Text.StringBuilder builder, XmlWriterSettings settings)
        {
            return new XmlWriter (builder, settings);
        }

        public static XmlWriter Create(XmlWriter writer, XmlWriterSettings settings)
        {
            return new XmlWriter (writer, settings);
        }

        /// <summary>
        /// This method is public and virtual, so callers can invoke it directly as well as through
        /// IDisposable. When disposing is false, nothing is released and only GC.SuppressFinalize
        /// runs.
        /// </summary>
        public virtual void Dispose (bool disposing)
        {
            if (disposing)
            {
                try
                {
                    { 
                        // Uses reflection to find a non-public instance method named Dispose on
                        // the runtime type of _writer or its bases. When the lookup finds nothing,
                        // the code falls back to Close to end the inner writer.
                        System.Reflection.MethodInfo m = _writer.GetType().GetMethod("Dispose", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        if (m!=null)
                        {
                            // disposing is always true inside this branch, so the inner writer is
                            // asked for a full dispose. An exception thrown by the invoked method
                            // arrives wrapped in TargetInvocationException.
                            m.Invoke (_writer, new object[]{disposing});
                        } 
                        else
                        {
                            _writer.Close ();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures from the lookup, the invocation or Close are all routed here. When
                    // this throw happens, the GC.SuppressFinalize call below does not run.
                    throw e.LogAndProcessException ("Unable to Dispose");
                }
            }
            // Runs for both values of disposing, provided no exception escaped the block above.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is an explicit interface implementation, reached through a using block or a cast to
        /// IDisposable. It always disposes with disposing set to true.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose (true);
        }
          
        public virtual void Flush() 
        {
            try
            {
                // Pushes buffered output to the destination. Callers need it before reading a
                // StringBuilder or stream while the writer is still open.
                this._writer.Flush();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to Flush");
            }
        }

        public virtual void WriteAttributes(XmlReader reader, bool defattr) 
        {
            try
            {
                // Reads through the reader wrapper's internal _reader, so attributes are copied
                // from wherever that inner reader is positioned. A null reader fails inside the
                // try block and is routed like any other error.
                this._writer.WriteAttributes (reader._reader, defattr);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteAttributes for '{0}'", reader);
            }
        }

        public virtual void WriteAttributeString(string name, string value) 
        {
            try
            {
                this._writer.WriteAttributeString(name, value);
            }
            catch (Exception e)
            {
                // Only the first 200 characters of value go into the message. A 500-character
                // value is reported as characters 0 to 199, a 150-character value appears whole,
                // and null stays null because the null test runs before Length.
                throw e.LogAndProcessException ("Unable to WriteAttributeString for '{0}' and '{1}'", name, value != null && value.Length > 200 ? value.Substring(0, 200) : value);
            }
        }

        public virtual void WriteAttributeString(string name, string ns, string value) 
        {
            try
            {
                this._writer.WriteAttributeString(name, ns, value);
            }
            catch (Exception e)
            {
                // The value is capped at 200 characters as above, and ns is left out of the
                // message.
                throw e.LogAndProcessException ("Unable to WriteAttributeString for '{0}' and '{1}' and namespace.", name, value != null && value.Length > 200 ? value.Substring(0, 200) : value);
            }
        }

        public virtual void WriteAttributeString(string prefix, string name, string ns, string value)
        {
            try
            {
                this._writer.WriteAttributeString(prefix, name, ns, value);
            }
            catch (Exception e)
            {
                // prefix fills the third slot, after name and the capped value.
                throw e.LogAndProcessException ("Unable to WriteAttributeString for '{0}' and '{1}' and namespace and prefix {2}.", name, value != null && value.Length > 200 ? value.Substring(0, 200) : value, prefix);
            }
        }

        public virtual void WriteBase64(byte[] buffer, int index, int count)
        {
            try
            {
                this._writer.WriteBase64(buffer, index, count);
            }
            catch (Exception e)
            {
                // The message reports only index and count, never the contents of buffer.
                throw e.LogAndProcessException ("Unable to WriteBase64 for '{0}' and '{1}'.", index, count);
            }
        }

        public virtual void WriteBinHex(byte[] buffer, int index, int count)
        {
            try
            {
                this._writer.WriteBinHex(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteBinHex for '{0}' and '{1}'.", index, count);
            }
        }

        public virtual void WriteCData(string text)
        {
            try
            {
                this._writer.WriteCData(text);
            }
            catch (Exception e)
            {
                // CData text in the message is capped at 200 characters, the same cap used for
                // comments, strings and element values below.
                throw e.LogAndProcessException ("Unable to WriteCData for '{0}'.", text != null && text.Length > 200 ? text.Substring(0, 200) : text);
            }
        }

        public virtual void WriteCharEntity(char ch)
        {
            try
            {
                this._writer.WriteCharEntity(ch);
            }
            catch (Exception e)
            {
                // The character itself fills {0}, so the message carries a single character.
                throw e.LogAndProcessException ("Unable to WriteCharEntity for '{0}'.", ch);
            }
        }

        public virtual void WriteChars(char[] buffer, int index, int count)
        {
            try
            {
                this._writer.WriteChars(buffer, index, count);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteChars for '{0}' and '{1}'.", index, count);
            }
        }

        public virtual void WriteComment(string text)
        {
            try
            {
                this._writer.WriteComment(text);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteComment for '{0}'.", text != null && text.Length > 200 ? text.Substring(0, 200) : text);
            }
        }

        public virtual void WriteDocType(string name, string pubid, string sysid, string subset)
        {
            try
            {
                this._writer.WriteDocType(name, pubid, sysid, subset);
            }
            catch (Exception e)
            {
                // Only name goes into the message. pubid, sysid and subset are dropped.
                throw e.LogAndProcessException ("Unable to WriteDocType for '{0}'.", name);
            }
        }

        public virtual void WriteElementString(string name, string value)
        {
            try
            {
                this._writer.WriteElementString(name, value);
            }
            catch (Exception e)
            {
                // name and the capped value appear in the message. When value is null, the {1}
                // slot receives null.
                throw e.LogAndProcessException ("Unable to WriteElementString for '{0}' and '{1}'", name, value != null && value.Length > 200 ? value.Substring(0, 200) : value);
            }
        }

        public virtual void WriteElementString(string name, string ns, string value)
        {
            try
            {
                this._writer.WriteElementString(name, ns, value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteElementString for '{0}' and '{1}' and namespace.", name, value != null && value.Length > 200 ? value.Substring(0, 200) : value);
            }
        }

        public virtual void WriteElementString(string prefix, string name, string ns, string value)
        {
            try
            {
                this._writer.WriteElementString(prefix, name, ns, value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteElementString for '{0}' and '{1}' and namespace and prefix {2}.", name, value != null && value.Length > 200 ? value.Substring(0, 200) : value, prefix);
            }
        }

        public virtual void WriteEndAttribute()
        {
            try
            {
                this._writer.WriteEndAttribute();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteEndAttribute");
            }
        }

        public virtual void WriteEndDocument()
        {
            try
            {
                // The inner writer closes any elements still open when the document ends.
                this._writer.WriteEndDocument();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteEndDocument");
            }
        }

        public virtual void WriteEndElement()
        {
            try
            {
                // The inner writer may write a short self-closing tag when the element has no
                // content. WriteFullEndElement below always writes a separate end tag.
                this._writer.WriteEndElement();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteEndElement");
            }
        }

        public virtual void WriteEntityRef(string name)
        {
            try
            {
                this._writer.WriteEntityRef(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteEntityRef for '{0}'", name);
            }
        }

        public virtual void WriteFullEndElement()
        {
            try
            {
                this._writer.WriteFullEndElement();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteFullEndElement");
            }
        }

        public virtual void WriteName(string name)
        {
            try
            {
                this._writer.WriteName(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteName for '{0}'", name);
            }
        }

        public virtual void WriteNmToken(string name)
        {
            try
            {
                this._writer.WriteNmToken(name);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteNmToken for '{0}'", name);
            }
        }

        public virtual void WriteNode(XmlReader reader, bool defattr)
        {
            try
            {
                // Copies from the reader wrapper's inner reader. The message says nothing about
                // the reader or the node.
                this._writer.WriteNode(reader._reader, defattr);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteNode");
            }
        }

        public virtual void WriteProcessingInstruction(string name, string text)
        {
            try
            {
                this._writer.WriteProcessingInstruction(name, text);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteProcessingInstruction for '{0}'", name);
            }
        }

        public virtual void WriteQualifiedName(string localName, string ns)
        { 
            try
            {
                this._writer.WriteQualifiedName(localName, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteQualifiedName for '{0}'", localName);
            }
        }

        public virtual void WriteRaw(string data)
        {
            try
            {
                // The inner writer writes data without escaping it, so the caller must supply
                // well-formed markup. The message does not include data.
                this._writer.WriteRaw(data);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteRaw");
            }
        }

        public virtual void WriteRaw(char[] buffer, int index, int count)
        {
            try
            {
                this._writer.WriteRaw(buffer, index, count);
            }
            catch (Exception e)
            {
                // Only index and count reach the message, matching the other buffer-based methods.
                throw e.LogAndProcessException ("Unable to WriteRaw for '{0}' and '{1}'.", index, count);
            }
        }

        public virtual void WriteStartAttribute(string localName)
        {
            try
            {
                this._writer.WriteStartAttribute(localName);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartAttribute for '{0}'", localName);
            }
        }

        public virtual void WriteStartAttribute(string localName, string ns) 
        {
            try
            {
                this._writer.WriteStartAttribute(localName, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartAttribute for '{0}' and namespace.", localName);
            }
        }

        public virtual void WriteStartAttribute(string prefix, string localName, string ns)
        {
            try
            {
                this._writer.WriteStartAttribute(prefix, localName, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartAttribute for '{0}' and namespace and prefix.", localName);
            }
        }

        public virtual void WriteStartDocument()
        {
            try
            {
                this._writer.WriteStartDocument();
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartDocument");
            }
        }

        public virtual void WriteStartDocument(bool standalone)
        {
            try
            {
                // standalone passes straight to the inner writer, and the message does not say
                // which value was given.
                this._writer.WriteStartDocument(standalone);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartDocument with Boolean.");
            }
        }

        public virtual void WriteStartElement(string localName)
        {
            try
            {
                this._writer.WriteStartElement(localName);
            }
            catch (Exception e)
            {
                // Only localName goes into the message, here and in the namespace and prefix
                // overloads below.
                throw e.LogAndProcessException ("Unable to WriteStartElement for '{0}'", localName);
            }
        }

        public virtual void WriteStartElement(string localName, string ns)
        {
            try
            {
                this._writer.WriteStartElement(localName, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartElement for '{0}' and namespace.", localName);
            }
        }

        public virtual void WriteStartElement(string prefix, string localName, string ns)
        {
            try
            {
                this._writer.WriteStartElement(prefix, localName, ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteStartElement for '{0}' and namespace and prefix.", localName);
            }
        }

        public virtual void WriteString(string text)
        {
            try
            {
                this._writer.WriteString(text);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteString for '{0}'", text != null && text.Length > 200 ? text.Substring(0, 200) : text);
            }
        }

        public virtual void WriteSurrogateCharEntity(char lowChar, char highChar)
        {
            try
            {
                // The arguments pass through in the same low-then-high order that the inner method
                // takes.
                this._writer.WriteSurrogateCharEntity(lowChar, highChar);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteSurrogateCharEntity");
            }
        }

        public virtual void WriteValue(bool value)
        {
            try
            {
                // Each typed WriteValue overload reports only the type name in its message, never
                // the value written.
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'bool'");
            }
        }

        public virtual void WriteValue(DateTime value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'DateTime'");
            }
        }

        public virtual void WriteValue(decimal value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'decimal'");
            }
        }

        public virtual void WriteValue(double value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'double'");
            }
        }

        public virtual void WriteValue(int value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'int'");
            }
        }

        public virtual void WriteValue(long value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'long'");
            }
        }

        public virtual void WriteValue(object value)
        {
            try
            {
              // Conversion of the object is left to the inner writer at run time. If that
              // conversion throws, the failure is routed like any other.
              this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'Object'");
            }
        }

        public virtual void WriteValue(float value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'float'");
            }
        }

        public virtual void WriteValue(string value)
        {
            try
            {
                this._writer.WriteValue(value);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteValue for 'string'");
            }
        }

        public virtual void WriteWhitespace(string ws)
        {
            try
            {
                // The message does not include ws.
                this._writer.WriteWhitespace(ws);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to WriteWhitespace");
            }
        }

        public virtual string LookupPrefix(string ns)
        {
            try
            {
                // Returns the inner writer's result directly. Unlike the properties, this method
                // routes failures through LogAndProcessException.
                return this._writer.LookupPrefix(ns);
            }
            catch (Exception e)
            {
                throw e.LogAndProcessException ("Unable to LookupPrefix");
            }
        }
    }
}
