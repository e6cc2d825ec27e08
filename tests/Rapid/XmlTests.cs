using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Rapid;
using Rapid.Xml;
using Xunit;

namespace Game.Tests
{
    public class XmlTests
    {
        [Flags]
        public enum Parts { None = 0, Head = 1, Tail = 2 }

        /// <summary>
        /// SortAttributes writes attributes by name, so A comes before Z.
        /// </summary>
        [XmlLayout(Layout = XmlLayoutOptions.SortAttributes)]
        public class Inner
        {
            public int Z;
            public string A;
        }

        public class Sample : IXmlSerializable
        {
            public int Count;
            public float Scale;
            public string Title;
            public bool On;
            public Parts Kind;
            public int[] Numbers;
            public List<int> Scores;
            public Inner Child;
            public Inner[] Items;
            [Serialize(SerializeFlags.Optional)] public IXmlSerializable Self;
            public bool WasDeserialized { get; private set; }

            public void FromXml(XmlNode node) { }
            public XmlNode ToXml() { return null; }
            public void Deserialized() { WasDeserialized = true; }
        }

        public class Holder
        {
            /// <summary>
            /// These defaults let the bad-value test tell a kept value from one that was read.
            /// </summary>
            public int Count = 5;
            public float Scale = 1f;
            public Dictionary<string, int> Ages;
            public Dictionary<string, Inner> Pets;
        }

        /// <summary>
        /// Used as a member filter. The filter must still apply inside list elements.
        /// </summary>
        class PickAttribute : Attribute { }

        public class Picked
        {
            [Pick] public List<Picked> Parts;
            [Pick] public int Z;
        }

        class Sheet : XmlGlobalsSheet
        {
            /// <summary>
            /// Setting _resolvedVars directly makes ResolveString use only this table.
            /// </summary>
            public Sheet(Dictionary<string, string> vars) { _resolvedVars = vars; }
        }

        static string Lines(params string[] lines)
        {
            // Written XML uses Environment.NewLine whatever the input used.
            return string.Join(Environment.NewLine, lines);
        }

        static XmlNode Parse(string text)
        {
            var xml = new XmlCollection();
            xml.LoadData(text);
            return xml.Root;
        }

        [Fact]
        public void LoadData_ThenToString_WritesTheTreeBack()
        {
            var xml = new XmlCollection();
            xml.LoadData("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Root Size=\"1 2.5\">\n  <Child Name=\"x\">hello</Child>\n  <Empty/>\n</Root>");

            Assert.Equal(new object[] { "1", "2.5" }, xml.Root.GetAttribute("Size").Values);
            // Output puts a space before ?>, indents with tabs, and keeps the self-closing
            // element.
            Assert.Equal(Lines(
                "<?xml version=\"1.0\" encoding=\"utf-8\" ?>",
                "<Root Size=\"1 2.5\">",
                "\t<Child Name=\"x\">hello</Child>",
                "\t<Empty/>",
                "</Root>"), xml.ToString());
        }

        [Fact]
        public void NodeTree_IsBuiltAndQueried()
        {
            var root = new XmlNode("Root");
            root.CreateChild("Item").CreateAttribute("Pos", 3, 4, 5);
            var other = new XmlNode("Other");
            other.CreateAttribute("Speed", 2.5f);
            other.CreateChild("Extra");
            // Merge takes over the attributes and appends the children after the existing ones.
            root.Merge(other);

            Assert.Equal("3 4 5", root.FindChild("Item").GetAttribute("Pos").CombinedValues());
            Assert.Equal(2.5f, root.TryGetAttributeValue<float>("Speed", 0f));
            // A missing attribute yields the fallback, while FindChild throws on a miss.
            Assert.Equal(7, root.TryGetAttributeValue<int>("Missing", 7));
            Assert.Equal(new[] { "Item", "Extra" }, root.Children.ConvertAll(c => c.Name));
            Assert.Throws<Exception>(() => root.FindChild("Nope"));
        }

        [Fact]
        public void Serializer_RoundTripsAnObjectThroughXmlText()
        {
            var source = new Sample
            {
                Count = 3, Scale = 1.25f, Title = "Vio", On = true, Kind = Parts.Head | Parts.Tail,
                Numbers = new[] { 1, 2 }, Scores = new List<int> { 7, 8 },
                Child = new Inner { Z = 1, A = "a" },
                Items = new[] { new Inner { Z = 2, A = "b" }, null, new Inner { Z = 3, A = "c" } }
            };
            source.Items[1] = source.Child; // a shared object is written in both places
            source.Self = source; // a cycle is cut, also on a dynamic member
            var serializer = new XmlSerializer(SerializerOptions.AllOptions);
            XmlNode node = serializer.Serialize(source);
            Assert.Contains("<Child A=\"a\" Z=\"1\"/>", node.ToString()); // Inner's [XmlLayout] sorts

            var copy = new Sample();
            // The copy is parsed from text, so the written format itself is tested.
            serializer.Deserialize(copy, Parse(node.ToString()), typeof(Sample), null, "test");

            Assert.Equal((3, 1.25f, "Vio", true, Parts.Head | Parts.Tail), (copy.Count, copy.Scale, copy.Title, copy.On, copy.Kind));
            Assert.Equal(new[] { 1, 2 }, copy.Numbers);
            Assert.Equal(new List<int> { 7, 8 }, copy.Scores);
            Assert.Equal((1, "a"), (copy.Child.Z, copy.Child.A));
            Assert.Equal(new[] { "b", "a", "c" }, Array.ConvertAll(copy.Items, i => i.A));
            // The cut cycle deserializes as null, and Deserialized is called after filling.
            Assert.Null(copy.Self);
            Assert.True(copy.WasDeserialized);

            source.Items[1] = null; // a null element is left out
            Assert.Equal(2, serializer.Serialize(source).FindChild("Items").Count);
        }

        [Fact]
        public void GlobalsSheet_ResolvesKnownNamesAndUnwrapsUnknownOnes()
        {
            var sheet = new Sheet(new Dictionary<string, string> { { "name", "Vio" } });
            // Unknown names lose their dollar signs and are kept as text.
            Assert.Equal("Hi Vio, x!", sheet.ResolveString("Hi $name$, $x$!"));
        }

        [Fact]
        public void LoadData_SkipsCommentAndDoctypeBeforeTheRoot()
        {
            XmlNode root = Parse("<!DOCTYPE sheet>\n<!-- made by hand -->\n<Sheet Id=\"1\"><Frame/></Sheet>");
            Assert.Equal("Sheet", root.Name);
            Assert.Equal("Frame", root.GetChild(0).Name);
        }

        [Fact]
        public void Attribute_WritesAndReadsNumbersInvariantUnderACommaCulture()
        {
            CultureInfo old = CultureInfo.CurrentCulture;
            // sv-SE uses a comma decimal separator. Floats must still be written and read with a
            // period. The finally block restores the thread's culture.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            try
            {
                var builder = new StringBuilder();
                new XmlAttribute("F", new[] { 1.5f, 2f }).ToString(ref builder);
                Assert.Equal("F=\"1.5 2\"", builder.ToString());
                Assert.Equal(0.25f, Parse("<N F=\"0.25\"/>").GetAttribute("F").ValueFloat);
            }
            finally
            {
                CultureInfo.CurrentCulture = old;
            }
        }

        [Fact]
        public void Deserialize_BadValue_ThrowsOrIsSkippedByOptions()
        {
            XmlNode node = Parse("<Holder Count=\"many\" Scale=\"2\"/>");
            // AllOptions throws on the bad Count. SerializeAllPublic skips it, so Count keeps 5
            // while Scale reads 2.
            Assert.Throws<Exception>(() => new XmlSerializer(SerializerOptions.AllOptions).Deserialize(new Holder(), node, typeof(Holder), null, ""));

            var holder = new Holder();
            new XmlSerializer(SerializerOptions.SerializeAllPublic).Deserialize(holder, node, typeof(Holder), null, "");
            Assert.Equal((5, 2f), (holder.Count, holder.Scale));
        }

        [Fact]
        public void Serializer_RoundTripsADictionary()
        {
            var serializer = new XmlSerializer(SerializerOptions.AllOptions);
            XmlNode node = serializer.Serialize(new Holder { Ages = new Dictionary<string, int> { { "Vio", 3 }, { "Tom", 4 } }, Pets = new Dictionary<string, Inner> { { "Cat", null } } });

            var copy = new Holder();
            serializer.Deserialize(copy, Parse(node.ToString()), typeof(Holder), null, "");
            Assert.Equal(new Dictionary<string, int> { { "Vio", 3 }, { "Tom", 4 } }, copy.Ages);
            // A null dictionary value comes back as a null entry under its key.
            Assert.Null(copy.Pets["Cat"]);
        }

        [Fact]
        public void Deserialize_KeepsTheAttributeFilterThroughAList()
        {
            var copy = new Picked();
            new XmlSerializer(SerializerOptions.None).Deserialize(copy, Parse("<Picked Z=\"9\"><Parts><Picked Z=\"2\"/></Parts></Picked>"), typeof(Picked), new[] { typeof(PickAttribute) }, "");
            Assert.Equal((9, 2), (copy.Z, copy.Parts[0].Z));
        }
    }
}
