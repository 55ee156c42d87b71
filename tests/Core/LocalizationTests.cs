/*
 * Checks the XML translation lookup. Each test writes a small language file whose Form node holds
 * Name, Ok and a list-valued Kind. It then reads values relative to a base node, switches
 * language, maps LCIDs to internal codes, and fills a page's web controls by matching control IDs
 * to element names. Entries that are missing come back as the text <Undefined>.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using beltavia.MsCrm.Core;
using Xunit;

namespace beltavia.Tests.Core
{
    public class LocalizationTests
    {
        /// <summary>
        /// The Name value carries the language code, so a test can tell which file a lookup was
        /// served from; the i children of Kind supply the list item texts.
        /// </summary>
        static string LanguageFile(string language)
        {
            return TestEnv.File(language + ".xml", "<localization><LocalizationInfo><Language>" + language + "</Language></LocalizationInfo>"
                + "<Title>Titel</Title><Form><Name>Name " + language + "</Name><Ok>OK</Ok><Kind><i>Eins</i><i>Zwei</i></Kind></Form></localization>");
        }

        [Fact]
        public void ValuesAreReadUnderTheBaseNode()
        {
            var ml = new CRMMultiLanguage("deu", LanguageFile("deu"), "Form");
            Assert.Equal("Name deu", ml.GetValue("Name"));
            // An empty node argument reads under the root instead of the base node, while a node
            // under which the key is absent yields <Undefined>.
            Assert.Equal("Titel", ml.GetValue("", "Title"));
            Assert.Equal("<Undefined>", ml.GetValue("Form", "Title"));
        }

        [Fact]
        public void WithoutBaseNodeValuesAreReadUnderTheRoot() =>
            Assert.Equal("Titel", new CRMMultiLanguage("deu", LanguageFile("deu")).GetValue("Title"));

        [Fact]
        public void FailedLanguageChangeKeepsThePreviousFile()
        {
            var ml = new CRMMultiLanguage("deu", LanguageFile("deu"), "Form");
            // The bad file lacks LocalizationInfo, so the change throws and the language read from
            // the old file stays deu; a later valid change still takes effect.
            Assert.ThrowsAny<Exception>(() => ml.ChangeLanguage(TestEnv.File("bad.xml", "<localization><Title>x</Title></localization>")));
            Assert.Equal("deu", ml.m_oLocalizationInfo.sLanguage);
            ml.ChangeLanguage(LanguageFile("eng"));
            Assert.Equal("Name eng", ml.GetValue("Name"));
        }

        /// <summary>
        /// 3079 (German, Austria) and 2057 (English, UK) map by their language, and 1049 (Russian)
        /// is expected to give eng as well.
        /// </summary>
        [Theory]
        [InlineData(3079, "deu")]
        [InlineData(2057, "eng")]
        [InlineData(1049, "eng")]
        public void LanguageCodeFromLcid(int lcid, string code) => Assert.Equal(code, CRMMultiLanguage.GetInternalLanguageCode(lcid));

        [Fact]
        public void PageControlsAreFilledById()
        {
            var form = new HtmlGenericControl("div") { ID = "Form" };
            var name = new Label { ID = "Name" };
            var ok = new TextBox { ID = "Ok", Text = "typed" };
            var kind = new DropDownList { ID = "Kind" };
            kind.Items.Add("1"); kind.Items.Add("2"); kind.Items.Add("3");
            var other = new Label { ID = "Other", Text = "same" };
            form.Controls.Add(name); form.Controls.Add(ok); form.Controls.Add(kind); form.Controls.Add(other);
            var page = new Page();
            page.Controls.Add(form);

            // Under Form, the Label takes its text from the matching element, the TextBox keeps
            // what was typed, the drop-down gets one text per i child with <Undefined> past the
            // last one, and the control without an element keeps its text.
            new CRMMultiLanguage("deu", LanguageFile("deu")).SetValues(page, "Form");

            Assert.Equal("Name deu", name.Text);
            Assert.Equal("typed", ok.Text);
            Assert.Equal(new[] { "Eins", "Zwei", "<Undefined>" }, new[] { kind.Items[0].Text, kind.Items[1].Text, kind.Items[2].Text });
            Assert.Equal("same", other.Text);
        }
    }
}
