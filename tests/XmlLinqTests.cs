/*
 * Tests the CrestronXmlLinq wrappers, whose names are aliased here over the System.Xml.Linq names.
 * Trees are built, saved and loaded through files, strings and a CrestronXml reader, then compared
 * with XNode.DeepEquals. Queries, edits, casts, annotations, line info, document order, streaming
 * and a failing write are each covered by their own test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Crestron.SimplSharp.CrestronXmlLinq;
using Xunit;
using CIO = Crestron.SimplSharp.CrestronIO;
using CrXml = Crestron.SimplSharp.CrestronXml;
using XAttribute = Crestron.SimplSharp.CrestronXmlLinq.XAttribute;
using XCData = Crestron.SimplSharp.CrestronXmlLinq.XCData;
using XComment = Crestron.SimplSharp.CrestronXmlLinq.XComment;
using XDeclaration = Crestron.SimplSharp.CrestronXmlLinq.XDeclaration;
using XDocument = Crestron.SimplSharp.CrestronXmlLinq.XDocument;
using XDocumentType = Crestron.SimplSharp.CrestronXmlLinq.XDocumentType;
using XElement = Crestron.SimplSharp.CrestronXmlLinq.XElement;
using XName = Crestron.SimplSharp.CrestronXmlLinq.XName;
using XNamespace = Crestron.SimplSharp.CrestronXmlLinq.XNamespace;
using XNode = Crestron.SimplSharp.CrestronXmlLinq.XNode;
using XNodeEqualityComparer = Crestron.SimplSharp.CrestronXmlLinq.XNodeEqualityComparer;
using XProcessingInstruction = Crestron.SimplSharp.CrestronXmlLinq.XProcessingInstruction;
using XStreamingElement = Crestron.SimplSharp.CrestronXmlLinq.XStreamingElement;
using Extensions = Crestron.SimplSharp.CrestronXmlLinq.Extensions;

namespace SimplSharpCore.Tests
{
    public class XmlLinqTests
    {
        public XmlLinqTests() { TestHost.Start(); }

        /// <summary>
        /// The string converts to an XNamespace, and Ns + "name" then gives a name in that
        /// namespace.
        /// </summary>
        private static readonly XNamespace Ns = "urn:rooms";

        /// <summary>
        /// Builds a new tree on every call, so a test can change one copy and compare it with
        /// another. The first room has id, lights and the text "Hall", and the second room holds
        /// one device.
        /// </summary>
        private static XElement Rooms()
        {
            return new XElement(Ns + "rooms",
                new XElement(Ns + "room", new XAttribute("id", "1"), new XAttribute("lights", 3), "Hall"),
                new XElement(Ns + "room", new XAttribute("id", "2"),
                    new XElement(Ns + "device", new XAttribute("id", "d1"))));
        }

        [Fact]
        public void TreeSavesAndLoadsBackEqual()
        {
            // The document holds one node of each kind a document can contain: declaration,
            // document type, processing instruction, comment and root.
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                new XDocumentType("rooms", null, null, "<!ELEMENT rooms ANY>"),
                new XProcessingInstruction("style", "type='a'"),
                new XComment("plan"),
                new XElement("rooms", new XAttribute("floor", 1), "text", new XCData("<raw>")));
            Assert.Equal(CrXml.XmlNodeType.DocumentType, doc.DocumentType.NodeType);
            // Two steps back from the root pass the comment and land on the processing
            // instruction.
            Assert.Equal(CrXml.XmlNodeType.ProcessingInstruction, doc.Root.PreviousNode.PreviousNode.NodeType);

            string file = Path.Combine(TestHost.Folder, "linq", "doc.xml");
            doc.Save(file);
            // The second Save overwrites the first with formatting disabled, and that is the file
            // the reader loads.
            doc.Save(file, SaveOptions.DisableFormatting);
            var reader = new CrXml.XmlTextReader(file);
            var loaded = XDocument.Load(reader);
            reader.Close();
            Assert.True(XNode.DeepEquals(doc, loaded));
            // The CDATA node stays a CDATA section in the file and is not written as escaped text.
            Assert.Contains("<![CDATA[<raw>]]>", File.ReadAllText(file));

            var text = new CIO.StringWriter();
            doc.Save(text);
            var parsed = XDocument.Parse(text.ToString());
            Assert.True(XNode.DeepEquals(doc, parsed));
            // Saving to the CrestronIO StringWriter keeps the declaration, so its standalone value
            // survives the Parse.
            Assert.Equal("yes", parsed.Declaration.Standalone);
        }

        [Fact]
        public void QueriesWalkTheTreeWithNames()
        {
            var root = Rooms();
            Assert.Equal(2, root.Elements(Ns + "room").Count());
            // Element names carry their namespace, so the unqualified "room" matches neither
            // child.
            Assert.Empty(root.Elements("room"));
            var device = root.Descendants(Ns + "device").Single();
            // Ancestors run nearest first: the parent room, then rooms.
            Assert.Equal(new[] { "room", "rooms" }, device.Ancestors().Select(a => a.XName.LocalName).ToArray());
            // Attributes over the children takes only the "id" attributes, in document order, so
            // lights is skipped.
            Assert.Equal("1,2", string.Join(",", root.Elements().Attributes("id").Select(a => a.Value)));
            // The sequence form of Descendants over both rooms finds only the device, because the
            // first room holds only text.
            Assert.Equal("device", Extensions.Descendants(root.Elements()).Single().XName.LocalName);
            Assert.Equal(2, Extensions.Ancestors(new[] { device }).Count());
            Assert.Equal("urn:rooms", device.XName.NamespaceName);
            // The expanded "{namespace}local" string gives an XName equal to the element's name.
            Assert.True(XName.Get("{urn:rooms}device") == device.XName);
        }

        [Fact]
        public void ModificationsAndCasts()
        {
            var root = Rooms();
            var hall = root.Element(Ns + "room");
            Assert.Equal("3", hall.Attribute("lights").Value);
            // SetValue replaces the text "Hall" with "2.5", which the explicit double cast then
            // parses.
            hall.SetAttributeValue("lights", 4);
            hall.SetValue(2.5);
            Assert.Equal(2.5, (double)hall);
            // "note" has no namespace, so inside the urn:rooms default namespace it is written
            // with xmlns="", as the serialized text shows.
            hall.Add(new XElement("note", true));
            hall.AddFirst(new XComment("first"));
            Assert.True((bool)hall.Element("note"));
            hall.Element("note").ReplaceWith(new XElement("count", 7));
            Assert.Equal(7, (int?)hall.Element("count"));
            // Adding an XName as content adds its text, so "named" shows up as character data and
            // not as an element.
            hall.Add(XName.Get("named"));
            Assert.EndsWith("2.5<count xmlns=\"\">7</count>named</room>", hall.ToString(SaveOptions.DisableFormatting));
            // Removing the second room and setting lights to null delete those nodes, which leaves
            // the output below.
            root.Elements(Ns + "room").Last().Remove();
            hall.SetAttributeValue("lights", null);
            Assert.Equal("<rooms xmlns=\"urn:rooms\"><room id=\"1\"><!--first-->2.5<count xmlns=\"\">7</count>named</room></rooms>",
                root.ToString(SaveOptions.DisableFormatting));
            // The nullable cast of a missing element gives null instead of throwing.
            Assert.Null((int?)root.Element("missing"));
            // The "Z" makes the parsed DateTime UTC, so the "o" format ends with Z.
            Assert.Equal("2026-12-18T10:00:00.0000000Z", ((DateTime)new XElement("at", "2026-12-18T10:00:00Z")).ToString("o"));
        }

        [Fact]
        public void CDataCopyChangesAloneFromItsOriginal()
        {
            var original = new XCData("a");
            // The copy constructor makes an independent node, so changing the copy leaves the
            // original's value alone.
            var copy = new XCData(original);
            copy.Value = "b";
            Assert.Equal("a", original.Value);
        }

        [Fact]
        public void AnnotationsAndLineInfo()
        {
            var doc = XDocument.Parse("<a>\n  <b/>\n</a>", LoadOptions.SetLineInfo);
            var b = doc.Root.Element("b");
            Assert.True(b.HasLineInfo());
            Assert.Equal(2, b.LineNumber);
            Assert.Equal(4, b.LinePosition);
            Assert.False(new XElement("x").HasLineInfo());

            // Annotations are looked up by type, so Annotation<string> finds "note" and skips the
            // list, and RemoveAnnotations<string> removes only the strings.
            b.AddAnnotation("note");
            b.AddAnnotation(new List<int>());
            Assert.Equal("note", b.Annotation<string>());
            Assert.Single(b.Annotations<string>());
            b.RemoveAnnotations<string>();
            Assert.Null(b.Annotation<string>());

            var cdata = new XCData("c");
            cdata.AddAnnotation("one");
            Assert.Equal("one", cdata.Annotations<string>());
        }

        [Fact]
        public void ComparisonAndDocumentOrder()
        {
            var a = Rooms();
            var b = Rooms();
            Assert.True(XNode.DeepEquals(a, b));
            b.Element(Ns + "room").SetAttributeValue("id", "9");
            Assert.False(XNode.DeepEquals(a, b));

            var first = a.Element(Ns + "room");
            // Trees built in code contain no whitespace nodes, so the first room's NextNode is the
            // second room.
            var second = (XElement)first.NextNode;
            // CompareDocumentOrder is negative when its first argument comes earlier in the tree.
            Assert.True(XNode.CompareDocumentOrder(first, second) < 0);
            Assert.True(second.IsAfter(first));

            var comparer = new XNodeEqualityComparer();
            // The comparer treats trees built separately as equal through both its generic and its
            // non-generic interface, and their hash codes agree. Passing a non-node to the
            // non-generic Equals throws ArgumentException.
            Assert.True(comparer.Equals(Rooms(), Rooms()));
            var plain = (System.Collections.IEqualityComparer)comparer;
            Assert.True(plain.Equals(Rooms(), Rooms()));
            Assert.Equal(plain.GetHashCode(Rooms()), comparer.GetHashCode(Rooms()));
            Assert.Throws<ArgumentException>(() => plain.Equals("x", Rooms()));
        }

        [Fact]
        public void StreamingElementWritesContentWhenWritten()
        {
            var values = new List<int> { 1, 2 };
            // Select is lazy, so the content is computed when the element is written, and the 3
            // added afterwards is included.
            var streaming = new XStreamingElement("values", values.Select(v => new XElement("v", v)));
            values.Add(3);
            Assert.Equal("<values><v>1</v><v>2</v><v>3</v></values>", streaming.ToString(SaveOptions.DisableFormatting));

            // Copying into an XElement evaluates the content at that moment, so the copy keeps
            // three values while the streaming element later writes four.
            var copy = new XElement(streaming);
            values.Add(4);
            Assert.Equal(3, copy.Elements("v").Count());
            Assert.Equal(4, XElement.Parse(streaming.ToString()).Elements("v").Count());
        }

        [Fact]
        public void FailedWriteIsReported()
        {
            var sb = new System.Text.StringBuilder();
            var writer = CrXml.XmlWriter.Create(sb);
            // The writer is closed before WriteTo uses it. ThrowsAny accepts whatever exception
            // type the failed write raises.
            writer.Close();
            Assert.ThrowsAny<Exception>(() => new XElement("x").WriteTo(writer));
        }
    }
}
