/*
 * Round-trips a small Item through the JSON, XML and blank serializers, both as a string and
 * through a stream, with a non-ASCII name to show the text comes through intact. The stream checks
 * read from a fresh MemoryStream over the written bytes, or rewind the written one, because
 * reading starts at a stream's current position. The blank serializer accepts strings only and is
 * checked to refuse other types without touching the stream.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using Zalritro.Serialization.BlankSerialization;
using Zalritro.Serialization.JsonSerialization;
using Zalritro.Serialization.XMLSerialization;

namespace ReadinessTool.Tests
{
    public class SerializationTests
    {
        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
        }

        static readonly Item Sample = new Item { Name = "site é", Count = 3 };

        static void AssertSample(Item item)
        {
            Assert.Equal(Sample.Name, item.Name);
            Assert.Equal(Sample.Count, item.Count);
        }

        [Fact]
        public void JsonRoundTripsThroughStringAndStream()
        {
            var json = new JsonSerialization();
            json.Serialize(Sample, out string text);
            // Compact output with properties in declaration order, and é written as it is rather
            // than escaped.
            Assert.Equal("{\"Name\":\"site é\",\"Count\":3}", text);
            AssertSample(json.Deserialize<Item>(text));

            var stream = new MemoryStream();
            json.Serialize(Sample, stream);
            byte[] bytes = stream.ToArray();
            // The stream holds the same text as UTF-8 bytes; GetString keeps a byte order mark, so
            // equality also shows none is written.
            Assert.Equal(text, Encoding.UTF8.GetString(bytes));
            AssertSample(json.Deserialize<Item>(new MemoryStream(bytes)));
        }

        [Fact]
        public void XmlRoundTripsThroughStringAndStream()
        {
            var xml = new XmlSerialization();
            xml.Serialize(Sample, out string text);
            Assert.StartsWith("<?xml", text);
            Assert.Contains("<Name>site é</Name>", text);
            AssertSample(xml.Deserialize<Item>(text));

            var stream = new MemoryStream();
            xml.Serialize(Sample, stream);
            // Rewound so reading starts at the written data.
            stream.Position = 0;
            AssertSample(xml.Deserialize<Item>(stream));
        }

        [Fact]
        public void BlankPassesStringsThroughAndRefusesAnyOtherType()
        {
            var blank = new BlankSerialization();
            blank.Serialize("as is é", out string text);
            Assert.Equal("as is é", text);
            Assert.Equal("as is é", blank.Deserialize<string>("as is é"));

            var stream = new MemoryStream();
            blank.Serialize("as is é", stream);
            Assert.Equal("as is é", blank.Deserialize<string>(new MemoryStream(stream.ToArray())));

            // After the refused calls this one-byte stream must still be writable and at position
            // 0, so a refusal leaves it neither used nor closed.
            var untouched = new MemoryStream(new byte[] { 49 });
            Assert.Throws<ArgumentException>(() => blank.Serialize(1, untouched));
            Assert.Throws<ArgumentException>(() => blank.Serialize(Sample, out text));
            // Only string is accepted; any other type, even object, gets an ArgumentException.
            Assert.Throws<ArgumentException>(() => blank.Deserialize<int>("1"));
            Assert.Throws<ArgumentException>(() => blank.Deserialize<object>(untouched));
            Assert.True(untouched.CanWrite);
            Assert.Equal(0, untouched.Position);
        }
    }
}
