using System;
using System.IO;
using beltavia.Common.Interop;
using Xunit;

// The tests change process-wide state (windir, registry and event-log stores): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace beltavia.Tests.Core
{
    /// <summary>Temp folders; points Mono's registry and event log into one temp root.</summary>
    static class TestEnv
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "beltavia-tests-" + Name());

        static TestEnv()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
            EventHandler clean = (s, e) => { try { Directory.Delete(Root, true); } catch { } };
            AppDomain.CurrentDomain.DomainUnload += clean;
            AppDomain.CurrentDomain.ProcessExit += clean;
        }

        public static string Name() => "bt" + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The add-on's key HKLM\QCrmRegKeys.QAT, writable.</summary>
        public static RegistryManager Qat() => new RegistryManager(MsCrm.Core.QCrmRegKeys.QAT, true);

        public static string NewDir() => Directory.CreateDirectory(Path.Combine(Root, Name())).FullName;

        public static string File(string name, string text)
        {
            string path = Path.Combine(NewDir(), name);
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Writes %windir%\beltavia.config and points windir at it.</summary>
        public static void Config(string body) => Environment.SetEnvironmentVariable("windir",
            Path.GetDirectoryName(File("beltavia.config", "<configuration>" + body + "</configuration>")).Replace('/', '\\'));
    }
}
