/*
 * Exercises the text helpers using only strings and in-memory streams. It covers splitting a
 * street address into output fields by rule strings, comparing street elements, and a CSV writer
 * and reader round trip. It also covers quote-aware splitting of fields and lines, a name-value
 * field collection with import and export, and wrapping text into indented blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using beltavia.Common;
using beltavia.Common.IO;
using beltavia.Common.Text;
using beltavia.MsCrm.Core;
using Xunit;

namespace beltavia.Tests.Core
{
    public class TextTests
    {
        /// <summary>
        /// A shared sample address; tests that need other values build their own.
        /// </summary>
        static readonly QCrmStreetElements Street = new QCrmStreetElements { District = "Mitte", Street = "Hauptstr.", HouseNo = "12", HouseNoExt = "a" };

        [Fact]
        public void StreetIsSplitByRules()
        {
            // Element names in a rule match regardless of case and surrounding spaces, and their
            // values are joined with single spaces. The third rule names no element, so its output
            // is the given default, kept.
            string[] got = StreetSplitter.Split(new[] { "Street HouseNo HouseNoExt", " district ", "ignore" }, new[] { "", "", "kept" }, Street);
            Assert.Equal(new[] { "Hauptstr. 12 a", "Mitte", "kept" }, got);
            // house number 0 is dropped and the spaces left are collapsed
            var e = new QCrmStreetElements { District = "Mitte", Street = "Ring", HouseNo = "0", HouseNoExt = "" };
            Assert.Equal(new[] { "Ring Mitte" }, StreetSplitter.Split(new[] { "street houseno housenoext district" }, new[] { "" }, e));
        }

        [Fact]
        public void StreetSplitRejectsBadRuleLists()
        {
            // The rule and default arrays must have the same length, and a null rule list fails
            // with code 256.
            Assert.Throws<QCrmValidationException>(() => StreetSplitter.Split(new[] { "street" }, new string[0], Street));
            Assert.Equal(256u, Assert.Throws<QCrmException>(() => StreetSplitter.Split(null, new string[0], Street)).ErrorCode);
        }

        [Fact]
        public void StreetElementsCompareWithUnsetFields()
        {
            var a = new QCrmStreetElements { Street = "Ring", HouseNo = "1" };
            // Fields left unset on one side make the two addresses differ, whichever side is on
            // the left of the operator.
            Assert.True(a == new QCrmStreetElements { Street = "Ring", HouseNo = "1" });
            Assert.True(a != Street && Street != a);
        }

        [Fact]
        public void CsvWrittenIsReadBack()
        {
            var ms = new MemoryStream();
            var w = new CsvWriter(ms, Encoding.UTF8);
            // The header must be marked before values are set, and values are then addressed by
            // name or by column index.
            w.MarkupRecordFields(new[] { "Name", "Note" });
            w.SetFieldValue("Name", "a;b");
            w.SetFieldValue("Note", "say \"hi\"\r\nbye");
            w.WriteRecord();
            w.SetFieldValue(0, "second");
            w.WriteRecord();
            w.Flush();

            var r = new CsvReader(new MemoryStream(ms.ToArray()), Encoding.UTF8);
            // ReadRecords counts 3 lines including the header, while RecordsCount holds only the 2
            // data rows. The semicolon and quotes survive, and the CRLF inside the quoted value
            // comes back as a lone LF.
            Assert.Equal(3, r.ReadRecords(true));
            Assert.Equal(2, r.RecordsCount);
            Assert.True(r.SeekNextRecord());
            Assert.Equal(new[] { "a;b", "say \"hi\"\nbye" }, r.GetRecordFields());
            Assert.True(r.SeekNextRecord());
            // Values are not carried over between records, so the unset Note is empty in the
            // second row.
            Assert.Equal(new[] { "second", "" }, r.GetRecordFields());
            Assert.False(r.SeekNextRecord());
            Assert.Throws<ArgumentException>(() => r.GetRecordField("Missing"));
        }

        static CsvReader Reader(string text) => new CsvReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));

        [Fact]
        public void CsvWithoutHeaderNamesColumnsByNumber()
        {
            // Without a header, columns are named by their zero-based number as text. A comma
            // separator with single quotes keeps y,z as one field, and the short second row has no
            // column 1 to ask for by index.
            CsvReader r = Reader("x,'y,z'\r\n1");
            Assert.Equal(2, r.ReadRecords(false, ',', '\''));
            Assert.True(r.SeekNextRecord());
            Assert.Equal("y,z", r.GetRecordField("1"));
            Assert.True(r.SeekNextRecord());
            Assert.Throws<ArgumentException>(() => r.GetRecordField(1));
        }

        [Fact]
        public void CsvRejectsDuplicateHeaderAndMisuse()
        {
            // Duplicate header names fail with FormatException. The writer refuses to write before
            // fields are marked, refuses a second marking, and rejects unknown field names.
            Assert.Throws<FormatException>(() => Reader("a;a\n1;2").ReadRecords(true));
            var w = new CsvWriter(new MemoryStream());
            Assert.Throws<InvalidOperationException>(() => w.WriteRecord());
            w.MarkupRecordFields(new[] { "a" });
            Assert.Throws<InvalidOperationException>(() => w.MarkupRecordFields(1));
            Assert.Throws<ArgumentException>(() => w.SetFieldValue("b", "1"));
        }

        [Fact]
        public void QuotedTextIsSplitOutsideQuotes()
        {
            // A doubled quote inside a quoted field becomes one quote, the surrounding quotes are
            // removed, and a trailing separator yields a final empty field.
            Assert.Equal(new[] { "a", "", "b;c", "d\"e", "" }, TextSpliter.SplitQuotedStrings("a;;\"b;c\";\"d\"\"e\";", '"', ';'));
            // Line splitting keeps the quotes and the line break inside them, accepts both CRLF
            // and LF, and keeps an empty line.
            Assert.Equal(new[] { "a", "\"b\r\nc\"", "", "d" }, TextSpliter.SplitQuotedLines("a\r\n\"b\r\nc\"\n\nd", '"'));
            // a lone quote opens nothing
            Assert.Equal(new[] { "a", "O'Neil", "d" }, TextSpliter.SplitQuotedStrings("a;O'Neil;d", '\'', ';'));
            Assert.Equal(new[] { "5\" disk", "b" }, TextSpliter.SplitQuotedLines("5\" disk\nb", '"'));
        }

        [Fact]
        public void TextFieldsAreImportedAndExported()
        {
            // Parts are split at | and each name is split from its value at the first colon, so b
            // keeps x:y. With these flags the space before x is dropped and c has no value.
            TextFieldCollection f = TextFieldCollection.ImportFromString("a:1|b: x:y|c", ":", "|", false, true);
            Assert.Equal("x:y", f["b"].Value);
            Assert.False(f["c"].HasValue);
            Assert.Null(f["z"]);
            // Export writes the name, the separator, the value and then the pair separator after
            // every field; a field without a value is written as its name alone.
            Assert.Equal("a=1;b=x:y;c;", f.ExportToString("=", ";"));
            Assert.Equal(new[] { "a", "b" }, f.GetNonNull(false).Select(t => t.Name));
            // GetNonNull drops fields without values, and with true it copies the fields, as the
            // NotSame check confirms.
            TextFieldCollection copy = f.GetNonNull(true);
            Assert.Equal("a:1|b:x:y|", copy.ExportToString());
            Assert.NotSame(f["a"], copy["a"]);
            Assert.True(f.Remove("b"));
            Assert.False(f.Remove("b"));
            // Removing b moves c to index 1.
            Assert.Equal(1, f.IndexOf("c"));
            // names whose string hashes are equal under Mono are still two names
            Assert.Equal(2, TextFieldCollection.ImportFromString("al1N:1|aP3N:2").Count);
        }

        /// <summary>
        /// Duplicate names give 259 and an empty source gives 257.
        /// </summary>
        [Theory]
        [InlineData("a:1|a:2", 259u)]
        [InlineData("", 257u)]
        public void TextFieldImportErrors(string source, uint code) =>
            Assert.Equal(code, Assert.Throws<QGenericException>(() => TextFieldCollection.ImportFromString(source)).ErrorCode);

        /// <summary>
        /// A width of 6 with an indent of 2 leaves four characters per line, and each line ends
        /// with the given |. With KeepExistingLineBreaks, a | in the text also starts a new line,
        /// and that line is padded to full width.
        /// </summary>
        [Theory]
        [InlineData(false, "abcdefghij", "  abcd|  efgh|  ij|")]
        [InlineData(true, "ab|cdefgh", "  ab  |  cdef|  gh|")]
        public void TextBlockIsWrappedAndIndented(bool keepBreaks, string text, string expected)
        {
            var o = new FormatingOptions(2, 6, "|") { KeepExistingLineBreaks = keepBreaks };
            Assert.Equal(expected, TextFormatter.FormatTextBlock(o, text));
        }

        [Fact]
        public void TextBlockNeedsWidthAboveIndent() =>
            Assert.Throws<ArgumentException>(() => TextFormatter.FormatTextBlock(new FormatingOptions(6, 6, "|"), "x"));
    }
}
