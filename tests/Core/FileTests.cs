/*
 * Exercises three file helpers against real files under TestEnv's temp root: license files split
 * into a public header and a private last line, marker files set, checked and reset in a folder,
 * and a directory browser that lists subfolders, files and its parent. Each test works in freshly
 * made folders, so no test sees another's files.
 */
using System;
using System.IO;
using System.Linq;
using beltavia.Common;
using beltavia.Common.IO;
using beltavia.MsCrm.Core;
using Xunit;

namespace beltavia.Tests.Core
{
    public class FileTests
    {
        [Fact]
        public void LicenceFileIsSplitIntoPublicAndPrivateData()
        {
            // The name is the file name without its extension, the public data is every line up to
            // and including the last line break, and the final line is the private data from which
            // GetLicenseInfo derives its result.
            var lic = new QLicenseFile(TestEnv.File("Org.lic", "Owner: test\r\nModules: AC\r\n414243-0000"));
            Assert.Equal("Org", lic.Name);
            Assert.Equal("Owner: test\r\nModules: AC\r\n", lic.PublicData);
            Assert.Equal("414243-0000", lic.PrivateData);
            Assert.Equal("ABC", lic.GetLicenseInfo());
        }

        [Theory]
        [InlineData(null, 513u)]
        [InlineData("", 258u)]
        [InlineData("one line", 258u)]
        [InlineData("pub\r\nno dash", 258u)]
        public void LicenceFileFormatErrors(string text, uint code)
        {
            // A null text means the path is never written, so the missing file gives 513, while
            // the empty, one-line and dash-less texts all give 258.
            string path = text == null ? Path.Combine(TestEnv.NewDir(), "none.lic") : TestEnv.File("x.lic", text);
            Assert.Equal(code, Assert.Throws<QGenericException>(() => new QLicenseFile(path).GetLicenseInfo()).ErrorCode);
        }

        [Fact]
        public void MarkersAreSetCheckedAndReset()
        {
            var m = new MarkerFile(TestEnv.NewDir());
            Assert.True(m.Set("a"));
            Assert.True(m.Check("a"));
            // With only "a" set, the pair passes when the flag is true and fails when it is false.
            Assert.True(m.Check(true, "b", "a"));
            Assert.False(m.Check(false, "a", "b"));
            Assert.True(m.Reset("a"));
            Assert.False(m.Check("a"));
            // Resetting a marker that is already gone still reports true.
            Assert.True(m.Reset("a"));
            Assert.Throws<IOException>(() => new MarkerFile(Path.Combine(TestEnv.NewDir(), "gone")));
        }

        [Fact]
        public void DirectoryBrowserListsChildrenFilesAndParent()
        {
            string dir = TestEnv.NewDir();
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "f.txt"), "");

            var b = new DirectoryBrowser(dir);
            Assert.Equal(Path.GetFileName(dir), b.Name);
            Assert.Equal(new[] { "sub" }, b.Child.Select(c => c.Name));
            Assert.Equal(new[] { Path.Combine(dir, "sub") }, b.Child.Select(c => c.FullPath));
            Assert.Equal(new[] { Path.Combine(dir, "f.txt") }, b.Files);
            Assert.Equal(Path.GetDirectoryName(dir), b.Parent.FullPath);
            Assert.True(b.WriteAccess);
            // The root has no parent, so Parent is null there instead of throwing.
            Assert.Null(new DirectoryBrowser("/").Parent);
            Assert.Throws<IOException>(() => new DirectoryBrowser(Path.Combine(dir, "gone")));
        }
    }
}
