/*
 * Checks the CrestronXml types against expected behaviour: loading, editing and saving documents,
 * attribute collections, XPath with namespaces, text, stream and node readers, typed prefix
 * resolution, writer settings, change events, XmlConvert and object serialization. Each test
 * builds its own documents, readers or writers, so tests share only the Doc sample and the
 * TestHost setup. The constructor calls TestHost.Start before any test body runs. Files go under
 * TestHost.Folder in an "xml" subfolder through PathOf.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Crestron.SimplSharp.CrestronXml;
using Crestron.SimplSharp.CrestronXml.Serialization;
using EldaNor;
using Xunit;
using CIO = Crestron.SimplSharp.CrestronIO;
using XmlException = Crestron.SimplSharp.XmlException;

namespace SimplSharpCore.Tests
{
    /// <summary>
    /// Plain class with two public fields, used as the serialization payload whose Name and Value
    /// are compared after a round trip.
    /// </summary>
    public class Reading
    {
        public string Name;
        public int Value;
    }

    /// <summary>
    /// Fixes the declaration to version 1.0, utf-8 and standalone "yes", so the test can check that
    /// Standalone reads back as "yes".
    /// </summary>
    public class Declaration : XmlDeclaration
    {
        public Declaration(XmlDocument doc) : base("1.0", "utf-8", "yes", doc) { }
    }

    public class XmlTests
    {
        private const string Doc = "<?xml version=\"1.0\"?>\n<root id=\"1\" kind=\"a\">\n  <item n=\"x\">5</item>\n  <item n=\"y\">7</item>\n</root>";

        public XmlTests() { TestHost.Start(); }

        /// <summary>
        /// Builds the path as TestHost.Folder, then "xml", then the file name.
        /// </summary>
        private static string PathOf(string name)
        {
            return Path.Combine(TestHost.Folder, "xml", name);
        }

        [Fact]
        public void DocumentLoadsNavigatesEditsAndSaves()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Doc);
            var names = new List<string>();
            foreach (XmlAttribute a in doc.DocumentElement.Attributes)
                names.Add(a.Name + "=" + a.Value);
            Assert.Equal(new[] { "id=1", "kind=a" }, names);
            // Expects the first child to be the item element, not the whitespace before it, which
            // means LoadXml drops whitespace-only text.
            Assert.Equal(XmlNodeType.Element, doc.DocumentElement.FirstChild.NodeType);

            var added = doc.CreateElement("item");
            added.SetAttribute("n", "z");
            added.InnerText = "9";
            // Inserts z before x, then removes the last child (y). The expected result is items z
            // then x, with kind removed and an empty extra attribute added after id.
            doc.DocumentElement.InsertBefore(added, doc.DocumentElement.FirstChild);
            doc.DocumentElement.RemoveChild(doc.DocumentElement.LastChild);
            doc.DocumentElement.RemoveAttribute("kind");
            doc.DocumentElement.Attributes.Append(doc.CreateAttribute("extra"));

            string file = PathOf("doc.xml");
            doc.Save(file);
            // The second save must overwrite the file, so the reload below still finds a single
            // root.
            doc.Save(file);
            var fromFile = new XmlDocument();
            fromFile.Load(file);
            Assert.Equal("<root id=\"1\" extra=\"\"><item n=\"z\">9</item><item n=\"x\">5</item></root>", fromFile.DocumentElement.OuterXml);

            var text = new CIO.StringWriter();
            fromFile.Save(text);
            Assert.Contains("<item n=\"z\">9</item>", text.ToString());
            var fromStream = new XmlDocument();
            fromStream.Load(new CIO.MemoryStream(Encoding.UTF8.GetBytes(Doc)));
            // Loading the same sample from a UTF-8 byte stream should also give exactly the two
            // item elements.
            Assert.Equal(2, fromStream.DocumentElement.ChildNodes.Count);

            // The declaration is built against doc but never inserted, so only its own properties
            // are checked.
            var decl = new Declaration(doc);
            Assert.Equal(XmlNodeType.XmlDeclaration, decl.NodeType);
            Assert.Equal("yes", decl.Standalone);

            var bad = Assert.Throws<XmlException>(() => new XmlDocument().LoadXml("<a><b></a>"));
            Assert.Equal(1, bad.LineNumber);
        }

        [Fact]
        public void AttributesCopyFromIndexOnlyAndAreFoundByName()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r a=\"1\" b=\"2\"/>");
            var keep = doc.CreateAttribute("keep");
            var array = new XmlAttribute[4] { keep, null, null, keep };
            // Copying at index 1 fills slots 1 and 2 with a and b and leaves slots 0 and 3 holding
            // keep.
            doc.DocumentElement.Attributes.CopyTo(array, 1);
            Assert.Same(keep, array[0]);
            Assert.Equal("a", array[1].Name);
            Assert.Equal("b", array[2].Name);
            Assert.Same(keep, array[3]);
            // Index 4 equals the array length, so there is no room for any attribute and the call
            // must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => doc.DocumentElement.Attributes.CopyTo(array, 4));

            Assert.Equal("2", doc.DocumentElement.Attributes["b"].Value);
            Assert.Null(doc.DocumentElement.Attributes["c"]);
            // Attribute a has no namespace, so a lookup qualified with urn:x must miss.
            Assert.Null(doc.DocumentElement.Attributes["a", "urn:x"]);
        }

        [Fact]
        public void XPathSelectsWithAndWithoutNamespaces()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Doc);
            Assert.Equal(2, doc.SelectNodes("/root/item").Count);
            Assert.Equal("7", doc.SelectSingleNode("//item[@n='y']").InnerText);

            doc.LoadXml("<r xmlns=\"urn:t\"><v>3</v></r>");
            // Unprefixed XPath names match only elements in no namespace, so elements in the
            // default namespace urn:t are not found.
            Assert.Null(doc.SelectSingleNode("/r/v"));
            var ns = new XmlNamespaceManager(doc.NameTable);
            // The XPath prefix t only has to map to the same URI. It does not need to appear in
            // the document.
            ns.AddNamespace("t", "urn:t");
            Assert.Equal("3", doc.SelectSingleNode("/t:r/t:v", ns).InnerText);
            Assert.Equal(1, doc.SelectNodes("//t:v", ns).Count);
        }

        [Fact]
        public void ReadersWalkNodesAttributesContentAndSubtrees()
        {
            var reader = new XmlTextReader(new CIO.StringReader(Doc));
            var seen = new List<string>();
            int sum = 0;
            // Non-element nodes, including whitespace and end tags, are skipped.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element) continue;
                seen.Add(reader.Name);
                if (reader.Name == "item")
                {
                    // seen already includes this item, so the first item gives 3 + 2 - 2 = 3 and
                    // the second gives 3 + 3 - 2 = 4.
                    Assert.Equal(3 + seen.Count - 2, reader.LineNumber);
                    Assert.True(reader.MoveToAttribute("n"));
                    // MoveToAttribute leaves the reader on the attribute. It must return to the
                    // element before reading the element's content.
                    reader.MoveToElement();
                    // This call reads past the end tag. The loop's next Read then skips one node,
                    // which is harmless only because whitespace follows each item in Doc. The sum
                    // is 5 + 7 = 12.
                    sum += reader.ReadElementContentAsInt();
                }
            }
            Assert.Equal(new[] { "root", "item", "item" }, seen);
            Assert.Equal(12, sum);
            Assert.True(reader.HasLineInfo());

            var settings = new XmlReaderSettings { IgnoreWhitespace = true };
            var file = PathOf("read.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, Doc);
            var outer = XmlReader.Create(new CIO.FileStream(file, CIO.FileMode.Open), settings);
            // MoveToContent skips the declaration and whitespace and stops on root.
            Assert.Equal(XmlNodeType.Element, outer.MoveToContent());
            Assert.Equal("1", outer.GetAttribute("id"));
            outer.ReadToDescendant("item");
            // The subtree reader covers only the first item: start tag, text "5" and end tag,
            // which makes 3 reads.
            var sub = outer.ReadSubtree();
            int subCount = 0;
            while (sub.Read()) subCount++;
            Assert.Equal(3, subCount);
            outer.Close();

            var doc = new XmlDocument();
            doc.LoadXml(Doc);
            // Only root's subtree is walked. Whitespace nodes are filtered anyway, so the expected
            // list is the same either way.
            var nodes = new XmlNodeReader(doc.DocumentElement);
            var kinds = new List<XmlNodeType>();
            while (nodes.Read()) if (nodes.NodeType != XmlNodeType.Whitespace) kinds.Add(nodes.NodeType);
            Assert.Equal(new[] { XmlNodeType.Element, XmlNodeType.Element, XmlNodeType.Text, XmlNodeType.EndElement,
                XmlNodeType.Element, XmlNodeType.Text, XmlNodeType.EndElement, XmlNodeType.EndElement }, kinds.ToArray());
        }

        [Fact]
        public void TypedContentResolvesPrefixesThroughEachResolver()
        {
            const string xml = "<r xmlns:t=\"urn:t\"><v>t:x</v><v>t:y</v><v>t:z</v></r>";
            var qname = typeof(System.Xml.XmlQualifiedName);
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var ns = new XmlNamespaceManager(doc.NameTable);
            // Maps t to urn:m, a different URI from the document's urn:t, to show which resolver
            // each call consults.
            ns.AddNamespace("t", "urn:m");
            var text = new XmlTextReader(new CIO.StringReader(xml));
            text.ReadToDescendant("v");
            // Resolved through the manager, t:x becomes urn:m. After this call the reader sits on
            // the second v.
            Assert.Equal(new System.Xml.XmlQualifiedName("x", "urn:m"), text.ReadElementContentAs(qname, ns));
            // Here the reader is its own resolver, so t uses the document binding urn:t.
            Assert.Equal(new System.Xml.XmlQualifiedName("y", "urn:t"), text.ReadElementContentAs(qname, text, "v", ""));

            var nodes = new XmlNodeReader(doc.DocumentElement);
            nodes.ReadToDescendant("v");
            // The two skips move from the first v to the third, and Read enters its text node,
            // which ReadContentAs then converts.
            nodes.Skip();
            nodes.Skip();
            nodes.Read();
            Assert.Equal(new System.Xml.XmlQualifiedName("z", "urn:t"), nodes.ReadContentAs(qname, nodes));
        }

        /// <summary>
        /// Writes a single element a with attribute k and child b containing t, then flushes.
        /// </summary>
        private static void WriteSample(XmlWriter w)
        {
            w.WriteStartElement("a");
            w.WriteAttributeString("k", "v");
            w.WriteElementString("b", "t");
            w.WriteEndElement();
            w.Flush();
        }

        [Fact]
        public void WritersHonourSettingsOnEveryTarget()
        {
            var indented = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            const string expected = "<a k=\"v\">\n  <b>t</b>\n</a>";
            // Set before Create so the indented output uses "\n" instead of the platform default
            // newline.
            indented.NewLineChars = "\n";

            var sb = new StringBuilder();
            using (var w = XmlWriter.Create(sb, indented)) WriteSample(w);
            Assert.Equal(expected, sb.ToString());

            var text = new CIO.StringWriter();
            using (var w = XmlWriter.Create(text, new XmlWriterSettings())) WriteSample(w);
            // Default settings keep the declaration, and a StringWriter reports UTF-16, so the
            // declaration names utf-16.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-16\"?><a k=\"v\">", text.ToString());

            var stream = new CIO.MemoryStream();
            // UTF8Encoding(false) writes no byte order mark, so the decoded bytes equal the markup
            // exactly.
            var plain = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = new UTF8Encoding(false) };
            using (var w = XmlWriter.Create(stream, plain)) WriteSample(w);
            Assert.Equal("<a k=\"v\"><b>t</b></a>", Encoding.UTF8.GetString(stream.ToArray()));

            string file = PathOf("written.xml");
            var tw = new XmlTextWriter(file, Encoding.UTF8) { Formatting = System.Xml.Formatting.Indented };
            tw.WriteStartDocument();
            WriteSample(tw);
            // Indentation makes exact matching awkward, so only fragments are checked.
            // File.ReadAllText strips a UTF-8 byte order mark if one is present.
            tw.Close();
            Assert.Contains("<b>t</b>", File.ReadAllText(file));
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", File.ReadAllText(file));
        }

        [Fact]
        public void ChangeEventsReachEachSubscriberOnce()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r><a/></r>");
            var log = new List<string>();
            XmlNodeChangedEventHandler first = (s, e) => log.Add("1:" + e.Action + ":" + e.Node.Name);
            XmlNodeChangedEventHandler second = (s, e) => log.Add("2:" + e.Action + ":" + e.Node.Name);
            doc.NodeInserted += first;
            doc.NodeInserted += second;
            doc.NodeRemoved += first;
            doc.NodeChanged += first;
            doc.DocumentElement.AppendChild(doc.CreateElement("b"));
            // From here on only second sees inserts, while first still sees removes and changes.
            doc.NodeInserted -= first;
            doc.DocumentElement.AppendChild(doc.CreateElement("c"));
            // FirstChild is a, so first logs the removal.
            doc.DocumentElement.RemoveChild(doc.DocumentElement.FirstChild);
            // Setting a new attribute reports the attribute's text node being inserted before the
            // attribute itself.
            doc.DocumentElement.SetAttribute("x", "1");
            // Changing the value reports a change on the attribute's text node, which only first
            // receives.
            doc.DocumentElement.Attributes["x"].Value = "2";
            Assert.Equal(new[] { "1:Insert:b", "2:Insert:b", "2:Insert:c", "1:Remove:a", "2:Insert:#text", "2:Insert:x", "1:Change:#text" }, log);
        }

        [Fact]
        public void ConvertRoundTripsAndRejectsBadNames()
        {
            Assert.Equal("2026-12-18T10:30:00Z", XmlConvert.ToString(new DateTime(2026, 12, 18, 10, 30, 0, DateTimeKind.Utc), System.Xml.XmlDateTimeSerializationMode.Utc));
            // Ninety minutes must survive conversion to the XML duration string and back.
            Assert.Equal(TimeSpan.FromMinutes(90), XmlConvert.ToTimeSpan(XmlConvert.ToString(TimeSpan.FromMinutes(90))));
            Assert.True(XmlConvert.ToBoolean("1"));
            Assert.Equal(-1.5, XmlConvert.ToDouble("-1.5"));
            // The space, code point 0x20, is escaped as _x0020_.
            Assert.Equal("a_x0020_b", XmlConvert.EncodeName("a b"));
            Assert.Equal("a b", XmlConvert.DecodeName("a_x0020_b"));
            // A name may not begin with a digit.
            Assert.Throws<XmlException>(() => XmlConvert.VerifyName("1bad"));
        }

        [Fact]
        public void SerializationRoundTripsThroughFileStreamAndWriter()
        {
            var value = new Reading { Name = "temp", Value = 21 };
            string file = PathOf("reading.xml");
            CrestronXMLSerialization.SerializeObject(file, value);
            // The second call overwrites the file, so deserializing returns "again".
            CrestronXMLSerialization.SerializeObject(file, new Reading { Name = "again", Value = 2 });
            Assert.Equal("again", CrestronXMLSerialization.DeSerializeObject<Reading>(file).Name);
            // Tuple has no parameterless constructor, so the serializer rejects it. The next line
            // checks that the file still holds the previous content.
            Assert.Throws<InvalidOperationException>(() => CrestronXMLSerialization.SerializeObject(file, Tuple.Create(1, 2)));
            Assert.Equal("again", CrestronXMLSerialization.DeSerializeObject<Reading>(file).Name);

            var ns = new CrestronXmlSerializerNamespaces();
            ns.Add("r", "urn:reading");
            // An empty prefix mapped to an empty namespace stops the serializer from adding its
            // default namespace declarations.
            ns.Add("", "");
            var stream = new CIO.MemoryStream();
            CrestronXMLSerialization.SerializeObject(stream, value, ns);
            Assert.Contains("xmlns:r=\"urn:reading\"", Encoding.UTF8.GetString(stream.ToArray()));
            // Serializing leaves the position at the end of the stream, so it must be rewound
            // before reading.
            stream.Position = 0;
            var back = CrestronXMLSerialization.DeSerializeObject<Reading>(stream);
            Assert.Equal(value.Name, back.Name);
            Assert.Equal(value.Value, back.Value);

            var text = new CIO.StringWriter();
            CrestronXMLSerialization.SerializeObject(text, value);
            Assert.Equal(21, CrestronXMLSerialization.DeSerializeObject<Reading>(new CIO.StringReader(text.ToString())).Value);

            var q = new CrestronXmlQualifiedName("n", "urn:x");
            Assert.True(q.Equals(q));
            // Two qualified names are equal when both the name and the namespace match.
            Assert.True(q.Equals(new CrestronXmlQualifiedName("n", "urn:x")));
            Assert.False(q.Equals(new CrestronXmlQualifiedName("n", "urn:y")));
        }
    }
}
