/*
 * Unit tests fix the expected behaviour of the library's conversion, encoding, serialization,
 * cloning and reflection helpers, with Probe and HidingProbe as small sample types for the
 * serializers and the property proxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using beltavia.Common;
using beltavia.Common.Cryptography;
using beltavia.Common.Reflection;
using beltavia.Common.Serialization;
using beltavia.MsCrm.Core;
using Xunit;
using Conv = beltavia.Common.Convert;

namespace beltavia.Tests.Core
{
    public class Probe
    {
        public int Num { get; set; }
        public List<string> Items { get; set; }
        public string ReadOnly { get { return "r"; } }
    }

    /// <summary>
    /// Hides the inherited int Num with a string property of the same name, so the proxy test can
    /// check which of the two a lookup by name returns.
    /// </summary>
    public class HidingProbe : Probe { public new string Num => "n"; }

    public class ConversionTests
    {
        [Fact]
        public void EncoderAndXorEncoderAgreeAndRoundTrip()
        {
            const string text = "Pässwort-123 €x";
            string coded = Encoder.EncodeStr(text);
            Assert.Equal("7130", Encoder.EncodeStr("A"));
            // Encoder and XorEncoder with this key must produce the same coded string, and
            // decoding with either one must give back the original text.
            Assert.Equal(coded, XorEncoder.Encode(text, "q.address"));
            Assert.Equal(text, Encoder.DecodeStr(coded));
            Assert.Equal(text, XorEncoder.Decode(coded, "q.address"));
        }

        /// <summary>
        /// A three-digit coded string and an empty key are each expected to fail with error code
        /// 258.
        /// </summary>
        [Theory]
        [InlineData("713", "k")]
        [InlineData("7130", "")]
        public void XorDecodeRejectsBadInput(string coded, string key) =>
            Assert.Equal(258u, Assert.Throws<QGenericException>(() => XorEncoder.Decode(coded, key)).ErrorCode);

        /// <summary>
        /// The cases expect leading zeros up to a multiple of the boundary counted in bytes of two
        /// hex digits, plus upper-casing: with boundary 2 (four digits), 'abcde' becomes eight
        /// digits, and boundary 0 only upper-cases.
        /// </summary>
        [Theory]
        [InlineData("a0b", 1, "0A0B")]
        [InlineData("abcde", 2, "000ABCDE")]
        [InlineData("abc", 0, "ABC")]
        public void HexStringIsAlignedToBoundary(string hex, int boundary, string expected) =>
            Assert.Equal(expected, Conv.AlignHexString(hex, true, boundary));

        [Fact]
        public void HexStringConvertsToBytesAndBack()
        {
            // The leading zero byte of '000A0BFF' is expected to be dropped, so three bytes come
            // back, and converting back with false adds no padding.
            byte[] bytes = Conv.HexStringToByteArray("000A0BFF", true);
            Assert.Equal(new byte[] { 0x0A, 0x0B, 0xFF }, bytes);
            Assert.Equal("0A0BFF", Conv.ByteArrayToHexString(bytes, false));
            Assert.Throws<FormatException>(() => Conv.HexStringToByteArray("0x12", 1));
        }

        [Fact]
        public void XmlEscapedStringConvertsBack() =>
            Assert.Equal("5 &lt; 6 & <b>", Conv.XmlStringToString(Conv.StringToXmlString("5 &lt; 6 & <b>")));

        [Fact]
        public void TimeSpanShowsMilliseconds() =>
            Assert.Equal("26:3:4.056", Conv.TimeSpanToString(new TimeSpan(0, 26, 3, 4, 56)));

        [Fact]
        public void SerializersRoundTrip()
        {
            var dict = new Dictionary<string, int> { { "a", 1 } };
            Assert.Equal(dict, Base64Formatter.Deserialize<Dictionary<string, int>>(Base64Formatter.Serialize(dict)));
            // Empty input must deserialize to null, and a null object must serialize to an empty
            // string.
            Assert.Null(Base64Formatter.Deserialize<Dictionary<string, int>>(""));
            Assert.Equal("", Base64Formatter.Serialize<Probe>(null));

            string xml = XmlFormatter.Serialize(new Probe { Num = 3, Items = new List<string> { "x & y" } });
            Probe back = XmlFormatter.Deserialize<Probe>(xml);
            Assert.Equal(3, back.Num);
            Assert.Equal(new[] { "x & y" }, back.Items);
            Assert.Null(XmlFormatter.Deserialize<Probe>(""));
        }

        [Fact]
        public void ClonesAreDeep()
        {
            var list = new List<List<int>> { new List<int> { 1 } };
            List<List<int>> copy = ObjectCloner.Clone(list);
            // Adding to the copy's inner list must leave the original's inner list unchanged,
            // which a shallow copy would not do.
            copy[0].Add(2);
            Assert.Equal(new[] { 1 }, list[0]);
        }

        [Fact]
        public void PropertyProxyReadsAndWritesByName()
        {
            var p = new Probe();
            var proxy = new ObjectPropertyProxy(p);
            proxy.SetValue("Num", 5);
            Assert.Equal(5, p.Num);
            Assert.Equal("r", proxy.GetValue<string>("ReadOnly"));
            Assert.Equal(259u, Assert.Throws<QGenericException>(() => proxy.SetValue("ReadOnly", "x")).ErrorCode);
            Assert.Equal(257u, Assert.Throws<QGenericException>(() => proxy.GetValue<int>("Nope")).ErrorCode);
            Assert.Equal(257u, Assert.Throws<QGenericException>(() => new ObjectPropertyProxy(null)).ErrorCode);
            // a hiding property and two indexers share a name: the most derived one is kept
            Assert.Equal("n", new ObjectPropertyProxy(new HidingProbe()).GetValue<string>("Num"));
            Assert.True(new ObjectPropertyProxy(new NameValueCollection()).ContainsProperty("Item"));
        }
    }
}
