/*
 * Writes objects to XML and reads them back with XmlSerializer, working through the platform's
 * wrappers for files, streams, text readers and writers, and XML readers and writers. Each
 * overload checks its arguments, takes the System.IO or System.Xml object inside the wrapper
 * (InternalStream, InternalWriter, InternalReader, _writer or _reader), builds a new XmlSerializer
 * for the type and hands the work to it. The generic deserializers call the matching Type-based
 * overloads and turn a null result into default(T). When the serializer throws
 * InvalidOperationException, most overloads throw a new one that names the type or object and
 * carries the original's InnerException. The overloads that take an encoding style build their
 * serializer from a SoapReflectionImporter mapping instead of from the type directly.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Crestron.SimplSharp.CrestronIO;
using System.IO;

namespace Crestron.SimplSharp.CrestronXml.Serialization
{
	public static class CrestronXMLSerialization
	{
		/// <summary>
		/// The object is serialized into memory first. If XmlSerializer throws, the existing file
		/// is left as it was; the old file is deleted and rewritten only once a complete XML byte
		/// array exists.
		/// </summary>
		public static void SerializeObject(string filename, object objectToSerialize)
		{
			// An empty file name is rejected the same way as a null one, with
			// ArgumentNullException.
			if (string.IsNullOrEmpty(filename))
			{
				throw new ArgumentNullException("filename");
			}
			if(objectToSerialize == null)
			{
				throw new ArgumentNullException("objectToSerialize");
			}
			
			try
			{
				byte[] data;
				// The memory buffer is disposed before the file is touched, and ToArray copies its
				// contents into data so they outlive it.
				using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
				{
					XmlSerializer xmlSerializer = new XmlSerializer(objectToSerialize.GetType());
					xmlSerializer.Serialize(buffer, objectToSerialize);
					data = buffer.ToArray();
				}

				// We need to delete the file since StreamWriter and FileStream does not overwrite
				if (Crestron.SimplSharp.CrestronIO.File.Exists(filename))
				{
					Crestron.SimplSharp.CrestronIO.File.Delete(filename);
				}

				using (Crestron.SimplSharp.CrestronIO.FileStream writer = new Crestron.SimplSharp.CrestronIO.FileStream(filename, Crestron.SimplSharp.CrestronIO.FileAccess.Write))
				{
					// The bytes go through InternalStream, the stream held inside the wrapper, and
					// the using block disposes the wrapper when writing ends.
					writer.InternalStream.Write(data, 0, data.Length);
				}
			}
			catch(InvalidOperationException ioe)
			{
				// Only InvalidOperationException is caught, so I/O errors from the delete or the
				// open reach the caller unchanged. The new exception's inner exception is
				// ioe.InnerException, so ioe itself survives only as text in the message.
				throw new InvalidOperationException(string.Format(@"Unable to Serialize Object of Type {0} - {1}",objectToSerialize.GetType().ToString(), ioe.Message), ioe.InnerException);
			}
		}

		/// <summary>
		/// Writes at the caller's stream's current position. The stream is not closed here, so the
		/// caller still owns it after the call.
		/// </summary>
		public static void SerializeObject(Crestron.SimplSharp.CrestronIO.Stream stream, object objectToSerialize)
		{
			if(stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if(objectToSerialize == null)
			{
				throw new ArgumentNullException("objectToSerialize");
			}
			// A wrapper that holds no inner stream is reported as InvalidOperationException, not
			// ArgumentNullException.
			if(stream.InternalStream == null)
			{
				throw new InvalidOperationException(@"Unable to Serialize Object, Stream is null");
			}

			try 
			{
				XmlSerializer xmlSerializer = new XmlSerializer(objectToSerialize.GetType());
				xmlSerializer.Serialize(stream.InternalStream, objectToSerialize);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to Serialize Object of Type {0} - {1}", objectToSerialize.GetType().ToString(), ioe.Message), ioe.InnerException);
			}
		}

		public static void SerializeObject(Crestron.SimplSharp.CrestronIO.TextWriter paramTextWriter, object paramObjectToSerialize)
		{
			if(paramTextWriter == null)
			{
				throw new ArgumentNullException("paramTextWriter");
			}
			if(paramObjectToSerialize == null)
			{
				throw new ArgumentNullException("paramObjectToSerialize");
			}

			// The inner writer is kept in a local so the finally block can close the same object
			// that was checked for null.
			System.IO.TextWriter arg = paramTextWriter.InternalWriter;

			if (arg == null) 
			{
				throw new InvalidOperationException(string.Format("Unable to serialize {0}.  Internal TextWriter error.", paramObjectToSerialize));
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramObjectToSerialize.GetType());
				xs.Serialize(paramTextWriter.InternalWriter, paramObjectToSerialize);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to serialize {0}.  {1}.", paramObjectToSerialize, ioe.Message), ioe.InnerException);
			}
			finally
			{
				// Closes the caller's writer whether serialization succeeded or threw, so the
				// writer cannot be used after this call. The Stream and XmlWriter overloads do not
				// do this.
				arg.Close();
			}
		}

		public static void SerializeObject(XmlWriter paramXmlWriter, object paramObjectToSerialize)
		{
			if(paramXmlWriter == null)
			{
				throw new ArgumentNullException("paramTextWriter");
			}
			if(paramObjectToSerialize == null)
			{
				throw new ArgumentNullException("paramObjectToSerialize");
			}

			// _writer is the System.Xml writer held by the wrapper; serialization goes straight to
			// it, and it is left open.
			if (paramXmlWriter._writer == null) 
			{
				throw new InvalidOperationException(string.Format("Unable to serialize {0}.  Internal XmlWriter error.", paramObjectToSerialize));
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramObjectToSerialize.GetType());				
				xs.Serialize(paramXmlWriter._writer, paramObjectToSerialize);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to serialize {0}.  {1}.", paramObjectToSerialize, ioe.Message), ioe.InnerException);
			}
		}

		/// <summary>
		/// Works like the plain Stream overload, but passes the wrapper's XmlSerializerNamespaces
		/// so the caller decides which namespace prefixes are declared in the output.
		/// </summary>
		public static void SerializeObject(Crestron.SimplSharp.CrestronIO.Stream paramStream, object paramObjectToSerialize, EldaNor.CrestronXmlSerializerNamespaces paramNamespaces)
		{			
			if(paramStream == null)
			{
				throw new ArgumentNullException("paramStream");
			}
			if(paramObjectToSerialize == null)
			{
				throw new ArgumentNullException("paramObjectToSerialize");
			}
			if(paramNamespaces == null)
			{
				throw new ArgumentNullException("paramNamespaces");
			}
			if(paramStream.InternalStream == null)
			{
				throw new InvalidOperationException(string.Format("Unable to serialize {0}.  Internal stream error.", paramObjectToSerialize));
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramObjectToSerialize.GetType());
				// ActualXmlSerializerNamespaces is the System.Xml.Serialization object inside the
				// namespaces wrapper.
				xs.Serialize(paramStream.InternalStream, paramObjectToSerialize, paramNamespaces.ActualXmlSerializerNamespaces);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format("Unable to serialize {0}.  {1}.", paramObjectToSerialize, ioe.Message), ioe.InnerException);
			}
		}

		public static void SerializeObject(Crestron.SimplSharp.CrestronIO.TextWriter paramTextWriter, object paramObjectToSerialize, EldaNor.CrestronXmlSerializerNamespaces paramNamespaces)
		{
			if(paramTextWriter == null)
			{
				throw new ArgumentNullException("paramTextWriter");
			}
			if(paramObjectToSerialize == null)
			{
				throw new ArgumentNullException("paramObjectToSerialize");
			}
			if(paramNamespaces == null)
			{
				throw new ArgumentNullException("paramNamespaces");
			}

			System.IO.TextWriter arg = paramTextWriter.InternalWriter;

			if (arg == null) 
			{
				throw new InvalidOperationException(string.Format("Unable to serialize {0}.  Internal TextWriter error.", paramObjectToSerialize));
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramObjectToSerialize.GetType());
				// Like the overload without namespaces, this closes the underlying writer in the
				// finally block below.
				xs.Serialize(paramTextWriter.InternalWriter, paramObjectToSerialize, paramNamespaces.ActualXmlSerializerNamespaces);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to serialize {0}.  {1}.", paramObjectToSerialize, ioe.Message), ioe.InnerException);
			}
			finally 
			{
				arg.Close();
			}
		}

		public static void SerializeObject(XmlWriter paramXmlWriter, object paramObjectToSerialize, EldaNor.CrestronXmlSerializerNamespaces paramNamespaces)
		{
			if(paramXmlWriter == null)
			{
				throw new ArgumentNullException("paramXmlTextWriter");
			}
			if(paramObjectToSerialize == null)
			{
				throw new ArgumentNullException("paramObjectToSerialize");
			}
			if(paramNamespaces == null)
			{
				throw new ArgumentNullException("paramNamespaces");
			}
			if(paramXmlWriter._writer == null)
			{
				throw new InvalidOperationException(@"Unable to serialize {0}.  Internal XmlWriter error.");
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramObjectToSerialize.GetType());
				// The writer is left open, so the caller can go on writing after the serialized
				// element.
				xs.Serialize(paramXmlWriter._writer, paramObjectToSerialize, paramNamespaces.ActualXmlSerializerNamespaces);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to serialize {0}.  {1}.", paramObjectToSerialize, ioe.Message), ioe.InnerException);
			}
		}

		/// <summary>
		/// Produces SOAP-encoded XML. The mapping comes from paramType, not from the object's
		/// runtime type, and the encoding style must be a non-empty string.
		/// </summary>
		public static void SerializeObject(Type paramType, XmlTextWriter paramXmlTextWriter, object paramObjectToSerialize, EldaNor.CrestronXmlSerializerNamespaces paramNamespaces, string paramEncodingStyle)
		{
			if(paramXmlTextWriter == null)
			{
				throw new ArgumentNullException("paramXmlTextWriter");
			}
			if(paramObjectToSerialize == null)
			{
				throw new ArgumentNullException("paramObjectToSerialize");
			}
			if(paramNamespaces == null)
			{
				throw new ArgumentNullException("paramNamespaces");
			}
			if(string.IsNullOrEmpty(paramEncodingStyle))
			{
				throw new ArgumentNullException("paramEncodingStyle");
			}
			if(paramXmlTextWriter._writer == null)
			{
				throw new InvalidOperationException(@"Unable to serialize {0}.  Internal XmlTextWriter error.");
			}

			try
			{
				// SoapReflectionImporter builds an encoded-style type mapping, and the
				// XmlSerializer built from that mapping writes the SOAP encoded form rather than
				// literal XML.
				SoapReflectionImporter sri = new SoapReflectionImporter();
				XmlTypeMapping xm = sri.ImportTypeMapping(paramType);
				XmlSerializer xs = new XmlSerializer(xm);

				xs.Serialize(paramXmlTextWriter._writer, paramObjectToSerialize, paramNamespaces.ActualXmlSerializerNamespaces, paramEncodingStyle);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to serialize {0}.  {1}.", paramObjectToSerialize, ioe.Message), ioe.InnerException);
			}

		}

		/// <summary>
		/// Calls the Type-and-file overload, so a missing file gives default(T) rather than an
		/// exception, because that overload returns null.
		/// </summary>
		public static T DeSerializeObject<T>(string filename)
		{
			T returnObject = default(T);
			if(string.IsNullOrEmpty(filename))
			{
				throw new ArgumentNullException("filename");
			}
			if((returnObject = (T)CrestronXMLSerialization.DeSerializeObject(typeof(T), filename)) == null)
			{
				return default(T);
			}
			return returnObject;
		}

		public static T DeSerializeObject<T>(Crestron.SimplSharp.CrestronIO.Stream stream)
		{
			T returnObject = default(T);
			if(stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if((returnObject = (T)CrestronXMLSerialization.DeSerializeObject(typeof(T), stream)) == null)
			{
				return default(T);
			}
			return returnObject;
		}

		/// <summary>
		/// A missing file returns null, and a notice is logged only when IsShowExtraEnabled is set.
		/// Errors from reading or parsing reach the caller.
		/// </summary>
		public static object DeSerializeObject(Type type, string filename)
		{ 
			if(string.IsNullOrEmpty(filename))
			{
				throw new ArgumentNullException("filename");
			}
			if(type == null)
			{
				throw new ArgumentNullException("TypeOfObject");
			}
			try
			{
				if(Crestron.SimplSharp.CrestronIO.File.Exists(filename))
				{
					object returnValue = null;
					// The file is read through the stream overload, and the using block disposes
					// the wrapper, releasing the file before the result is returned.
					using (Crestron.SimplSharp.CrestronIO.FileStream reader = new Crestron.SimplSharp.CrestronIO.FileStream(filename, Crestron.SimplSharp.CrestronIO.FileAccess.Read))
					{
						returnValue = CrestronXMLSerialization.DeSerializeObject(type, reader);
					}
					if(returnValue != null)
					{
						return returnValue;
					}
					return null;
				}
				else
				{
					if(InitialParametersClass.IsShowExtraEnabled)
					ErrorLog.Notice("Unable to deserialize object, file not found on system: " + filename);
					return null;
				}
			}
			catch
			{
				// A bare throw rethrows the original exception with its stack trace. This overload
				// therefore does not add the type-naming wrapper that the serialize overloads add.
				throw;
			}
		}

		public static object DeSerializeObject(Type type, Crestron.SimplSharp.CrestronIO.Stream stream)
		{
			if(stream == null)
			{
				throw new ArgumentNullException("stream");
			}
			if(type == null)
			{
				throw new ArgumentNullException("TypeOfObject");
			}
			
			try
			{
				// A wrapper with no inner stream gives null here, while the Stream serialize
				// overload throws in the same case.
				if(stream.InternalStream != null)
				{
					XmlSerializer xs = new XmlSerializer(type);
					// Reads from the stream's current position; the stream is not closed here.
					object returnValue = xs.Deserialize(stream.InternalStream);
					if(returnValue != null)
					{
						return returnValue;
					}
					return null;
				}
				else
				{
					if(InitialParametersClass.IsShowExtraEnabled)
					ErrorLog.Notice("Unable to deserialize object, stream is null: " + stream.ToString());
					return null;
				}
			}
			catch
			{    
				throw;
			}
		}

		public static object DeSerializeObject(Type paramType, Crestron.SimplSharp.CrestronIO.TextReader paramTextReader)
		{
			if(paramTextReader == null)
			{
				throw new ArgumentNullException("paramTextReader");
			}
			if (paramType == null)
			{
				throw new ArgumentNullException("paramType");
			}
			// Instead of throwing, this logs an error and returns null, and the generic TextReader
			// overload passes that on as default(T).
			if (paramTextReader.InternalReader == null) 
			{
				ErrorLog.Error(string.Format(@"Unable to serialize {0}.  Internal TextReader error.", paramTextReader));
				return null;
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramType);

				// The whole document is read from the inner reader, and the reader is left open
				// for the caller.
				return xs.Deserialize(paramTextReader.InternalReader);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to Deserialize Object of Type {0} - {1}", paramType.ToString(), ioe.Message), ioe.InnerException);
			}
		}

		public static T DeSerializeObject<T>(Crestron.SimplSharp.CrestronIO.TextReader paramTextReader)
		{
			if (paramTextReader == null) 
			{
				throw new ArgumentNullException("paramTextReader");
			}

			if (paramTextReader.InternalReader == null) 
			{
				ErrorLog.Error(string.Format(@"Unable to deserialize {0}.  Internal TextReader error.", paramTextReader));
				return default(T);
			}

			try 
			{
				// This goes through the Type overload, so an InvalidOperationException it throws
				// is caught again below and wrapped a second time.
				object temp = CrestronXMLSerialization.DeSerializeObject(typeof(T), paramTextReader);
				if (temp == null) 
				{
					return default(T);
				}
				return (T)temp;
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format(@"Unable to deserialize {0}.", paramTextReader, ioe.Message), ioe.InnerException);
			}

		}

		public static object DeSerializeObject(Type paramType, XmlReader paramXmlReader)
		{
			if(paramType == null)
			{
				throw new ArgumentNullException("paramType");
			}
			if(paramXmlReader == null)
			{
				throw new ArgumentNullException("paramXmlReader");
			}
			if (paramXmlReader._reader == null) 
			{
				ErrorLog.Error(string.Format("Unable to deserialize {0}.  Internal XmlReader error.", paramXmlReader));
				return null;
			}

			try
			{
				XmlSerializer xs = new XmlSerializer(paramType);
				// Without an encoding style, the element is read as literal XML from the reader's
				// current node.
				return xs.Deserialize(paramXmlReader._reader);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format("Unable to deserialize {0}.", paramXmlReader, ioe.Message), ioe.InnerException);
			}
		}

		public static T DeSerializeObject<T>(XmlReader paramXmlReader)
		{
			if(paramXmlReader == null)
			{
				throw new ArgumentNullException("paramXmlReader");
			}
			if (paramXmlReader._reader == null) 
			{
				ErrorLog.Error(string.Format("Unable to deserialize {0}.  Internal XmlReader error.", paramXmlReader));
				return default(T);
			}

			try 
			{
				// If the Type overload returns null because the inner reader is missing or the XML
				// gives null, the caller gets default(T).
				object temp = CrestronXMLSerialization.DeSerializeObject(typeof(T), paramXmlReader);
				if (temp == null) 
				{
					return default(T);
				}
				return (T)temp;
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format("Unable to deserialize {0}.", paramXmlReader, ioe.Message), ioe.InnerException);
			}
		}

		public static object DeSerializeObject(Type paramType, XmlReader paramXmlReader, string paramEncodingStyle)
		{
			if(paramType == null)
			{
				throw new ArgumentNullException("paramType");
			}
			if(paramXmlReader == null)
			{
				throw new ArgumentNullException("paramXmlReader");
			}
			if (string.IsNullOrEmpty(paramEncodingStyle)) 
			{
				throw new ArgumentNullException("paramEncodingStyle");
			}
			if (paramXmlReader._reader == null) 
			{
				ErrorLog.Error(string.Format("Unable to deserialize {0}.  Internal XmlReader error.", paramXmlReader));
				return null;
			}

			try
			{
				// The SOAP mapping is built from paramType. The encoding style passed to
				// Deserialize must match the one used when writing, for example with the
				// XmlTextWriter overload above.
				SoapReflectionImporter sri = new SoapReflectionImporter();
				XmlTypeMapping xm = sri.ImportTypeMapping(paramType);
				XmlSerializer xs = new XmlSerializer(xm);

				return xs.Deserialize(paramXmlReader._reader, paramEncodingStyle);
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format("Unable to deserialize {0}.", paramXmlReader, ioe.Message), ioe.InnerException);
			}
        }

		/// <summary>
		/// The result comes back as object even though the method is generic. If the Type overload
		/// returns null, the result is default(T) boxed, for example 0 when T is int. An empty
		/// encoding style throws ArgumentException here, but ArgumentNullException in the Type
		/// overload.
		/// </summary>
		public static object DeSerializeObject<T>(XmlReader paramXmlReader, string paramEncodingStyle)
		{
			if(paramXmlReader == null)
			{
				throw new ArgumentNullException("paramXmlReader");
			}			
			if(string.IsNullOrEmpty(paramEncodingStyle))
			{
				throw new ArgumentException("paramEncodingStyle is null or empty.","paramEncodingStyle");
			}			
			if (paramXmlReader._reader == null) 
			{
				ErrorLog.Error(string.Format("Unable to deserialize {0}.  Internal XmlReader error.", paramXmlReader));
				return null;
			}

			try
			{
				// paramType is typeof(T), so the mapping and the encoding-style check are the same
				// as in the non-generic overload.
				object temp = CrestronXMLSerialization.DeSerializeObject(typeof(T), paramXmlReader, paramEncodingStyle);
				if (temp == null) 
				{
					return default(T);
				}
				return (T)temp;
			}
			catch(InvalidOperationException ioe)
			{
				throw new InvalidOperationException(string.Format("Unable to deserialize {0}.", paramXmlReader, ioe.Message), ioe.InnerException);
			}
        }
	}
}
