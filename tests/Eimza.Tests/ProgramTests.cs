/*
 * Runs the built Eimza.dll under dotnet in a fresh temporary folder for each test, with the stubs
 * folder put ahead of the inherited PATH. Run writes a config file into that folder, sends one
 * line of input, waits up to a minute for a zero exit code and returns the captured output. Tests
 * then check that output and the files left in the folder. xUnit makes a new instance per test, so
 * each test gets its own folder, which Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Eimza.Tests
{
    // Runs the built program as a user does: a fresh folder as the stand-in PC, stubs/ first on PATH.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Static, so the search runs once for the class, not once per test.
        /// </summary>
        static readonly string stubs = FindStubs();
        readonly string pc = Directory.CreateTempSubdirectory("eimza").FullName;

        static string FindStubs()
        {
            string folder = AppContext.BaseDirectory;
            // Walks up from the test binaries until a parent holds stubs. If none does,
            // GetDirectoryName reaches null and Path.Combine throws instead of looping forever.
            while (!Directory.Exists(Path.Combine(folder, "stubs")))
            {
                folder = Path.GetDirectoryName(folder);
            }
            return Path.Combine(folder, "stubs");
        }

        public void Dispose()
        {
            // Recursive, so everything the program wrote into the folder goes too.
            Directory.Delete(pc, true);
        }

        string PcFile(string name)
        {
            // PATH is joined with ':', so this runs on Unix, where a name like C:\jbys\client.log
            // is not rooted. It becomes one file name inside the folder, backslashes included.
            return Path.Combine(pc, name);
        }

        string Run(string setup = "-setup.exe")
        {
            // The suffix goes into every source element: the default gives names such as
            // java-setup.exe, while "-missing.exe" gives java-missing.exe.
            File.WriteAllText(PcFile("eimzayol.xml"), $"<eimzayol><java><source>java{setup}</source></java><Acs><source>acs{setup}</source></Acs>"
                + $"<akia><source>akia{setup}</source></akia><jbys><source>jbys{setup}</source></jbys></eimzayol>");
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Eimza.dll"))
            {
                WorkingDirectory = pc,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Putting stubs first means its commands are found before any system ones of the same
            // name.
            startInfo.Environment["PATH"] = stubs + ":" + Environment.GetEnvironmentVariable("PATH");
            using Process process = Process.Start(startInfo);
            process.StandardInput.WriteLine();
            // Reading starts before the wait, so heavy output cannot fill the pipe and leave the
            // child blocked while WaitForExit waits.
            Task<string> output = process.StandardOutput.ReadToEndAsync();
            bool exited = process.WaitForExit(60000);
            if (!exited)
            {
                // Kills the whole process tree before the assert fails, so no child outlives the
                // test.
                process.Kill(true);
            }
            Assert.True(exited);
            Assert.Equal(0, process.ExitCode);
            return output.Result;
        }

        [Fact]
        public void EverythingInstalledIsRemovedAndInstalledAgain()
        {
            // The first run installs, so the second has something to remove.
            Run();
            File.WriteAllText(PcFile(@"C:\jbys\client.log"), "");
            using Process javaw = Process.Start(Path.Combine(stubs, "javaw"));

            string output = Run();

            Assert.Contains("Java kaldırma işlemi başlatıldı.", output);
            Assert.Contains("ACS Unified kaldırma işlemi başlatıldı.", output);
            // Exactly two lines after two runs means the removal cleared the earlier entries
            // rather than adding to them.
            Assert.Equal(new[] { "Java 8 Update 471", "ACS Unified PC/SC Driver" }, File.ReadAllLines(PcFile("products.txt")));
            Assert.Contains(@"C:\Program Files\Akia\uninstall.exe kaldırma işlemi başlatıldı.", output);
            Assert.Contains(@"C:\jbys\unins000.exe kaldırma işlemi başlatıldı.", output);
            Assert.Contains($"Process {javaw.Id} killed.", output);
            Assert.True(javaw.WaitForExit(5000));
            Assert.False(File.Exists(PcFile(@"C:\jbys\client.log")));
            Assert.Contains("Dosya başarıyla silindi.", output);
            Assert.Contains("Dosya başarıyla taşındı.", output);
        }

        [Fact]
        public void EmptyPcGetsEverythingInstalled()
        {
            string output = Run();

            Assert.Contains("Java uygulama yüklü değil", output);
            Assert.Contains("ACS Unified uygulama yüklü değil", output);
            Assert.Contains("No javaw.exe processes found.", output);
            Assert.Contains("Dosya bulunamadı.", output);
            Assert.Equal(new[] { "Java 8 Update 471", "ACS Unified PC/SC Driver" }, File.ReadAllLines(PcFile("products.txt")));
            Assert.True(File.Exists(PcFile(@"C:\Program Files\Akia\uninstall.exe")));
            Assert.True(File.Exists(PcFile(@"C:\Users\Public\Desktop\startJbysClient.bat")));
            Assert.False(File.Exists(PcFile(@"C:\jbys\startJbysClient.bat")));
        }

        [Fact]
        public void JbysLeftoversGoAndMissingInstallersAreReported()
        {
            File.WriteAllText(PcFile(@"C:\jbys\client.log"), "");
            // Entries that rd can't remove, each reported: more than a pipe holds.
            for (int i = 0; i < 300; i++)
            {
                // For example, C:\jbys\7 is padded with x up to 250 characters.
                Directory.CreateDirectory(PcFile($@"C:\jbys\{i}".PadRight(250, 'x')));
            }

            string output = Run("-missing.exe");

            Assert.False(File.Exists(PcFile(@"C:\jbys\client.log")));
            Assert.Contains("Kurulum sırasında bir hata oluştu", output);
            Assert.Contains("jbys yükleme hatası dosya yok", output);
            Assert.Contains("Kaynak dosya bulunamadı.", output);
        }
    }
}
