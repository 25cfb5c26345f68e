/*
 * Each test gets its own temporary folder holding a two-file cabinet built by gcab: xUnit creates
 * the class anew for every test, and Dispose deletes the folder afterwards. The tests list and
 * extract through the NordaTorLib alias (the whole cabinet, chosen files to chosen paths, and bad
 * input). A last test extracts once more through the MSCab that CalviRioDll compiles itself.
 */
extern alias NordaTorLib;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NordaTorLib::NordaTor;
using Xunit;

namespace CalviRio.Tests {

    /// <summary>
    /// NordaTor.MSCab over the Setupapi.dll stand-in (libSetupapi.so beside the tests), on
    /// cabinets made by gcab.
    /// </summary>
    public sealed class CabinetTests : IDisposable {

        private readonly string m_dir;
        private readonly string m_cab;

        public CabinetTests() {
            // The GUID keeps concurrent or leftover test folders apart.
            m_dir = Path.Combine(Path.GetTempPath(), "cabtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(m_dir, "src", "sub"));
            File.WriteAllText(Path.Combine(m_dir, "src", "a.txt"), "hello");
            File.WriteAllText(Path.Combine(m_dir, "src", "sub", "b.txt"), "cabinet world");
            m_cab = Path.Combine(m_dir, "test.cab");
            // -z compresses (MSZIP); gcab stores the subfolder as "sub\b.txt".
            ProcessStartInfo psi = new ProcessStartInfo("gcab", "-c -z \"" + m_cab + "\" a.txt sub/b.txt");
            psi.WorkingDirectory = Path.Combine(m_dir, "src");
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi)) {
                p.WaitForExit();
                // A failed gcab run fails the test in the constructor, before its body runs.
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose() {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void ListsAndExtractsWholeCabinet() {
            MSCabFileInfo[] files = MSCab.EnumCabContent(m_cab);
            // Sizes are the byte counts of the texts written above, "hello" 5 and "cabinet world"
            // 13, listed in the order they were added.
            Assert.Equal(new[] { "a.txt 5", "sub\\b.txt 13" }, files.Select(f => f.PathName + " " + f.Size).ToArray());

            string to = Path.Combine(m_dir, "out");
            Assert.True(MSCab.ExtractCabFile(m_cab, to));
            Assert.Equal("hello", File.ReadAllText(Path.Combine(to, "a.txt")));
            Assert.Equal("cabinet world", File.ReadAllText(Path.Combine(to, "sub", "b.txt")));
        }

        [Fact]
        public void ExtractsOnlyChosenFilesToChosenPaths() {
            string target = Path.Combine(m_dir, "chosen", "deep", "renamed.txt");
            // Cabinet names match without regard to case; a name not in the cabinet is ignored.
            KeyValuePair<string, string>[] chosen = {
                new KeyValuePair<string, string>("SUB\\B.TXT", target),
                new KeyValuePair<string, string>("none.txt", Path.Combine(m_dir, "chosen", "none.txt"))
            };
            Assert.True(MSCab.ExtractCabFile(m_cab, chosen));
            Assert.Equal("cabinet world", File.ReadAllText(target));
            // Only the target exists under chosen, so the name missing from the cabinet created
            // nothing, and the deep folder was created for the renamed file.
            Assert.Equal(new[] { target }, Directory.GetFiles(Path.Combine(m_dir, "chosen"), "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void DamagedOrMissingCabinetFails() {
            string garbage = Path.Combine(m_dir, "garbage.cab");
            File.WriteAllText(garbage, "this is not a cabinet");
            Assert.False(MSCab.ExtractCabFile(garbage, Path.Combine(m_dir, "out1")));
            Assert.Empty(MSCab.EnumCabContent(garbage));
            Assert.False(MSCab.ExtractCabFile(Path.Combine(m_dir, "missing.cab"), Path.Combine(m_dir, "out2")));

            // Headers intact, data cut off: listing works, extraction fails.
            string truncated = Path.Combine(m_dir, "truncated.cab");
            byte[] bytes = File.ReadAllBytes(m_cab);
            // Cutting the last 8 bytes leaves the headers whole but shortens the compressed data.
            File.WriteAllBytes(truncated, bytes.Take(bytes.Length - 8).ToArray());
            Assert.Equal(2, MSCab.EnumCabContent(truncated).Length);
            Assert.False(MSCab.ExtractCabFile(truncated, Path.Combine(m_dir, "out3")));
        }

        [Fact]
        public void CalviRioDllCopyExtracts() {
            // CalviRioDll compiles its own NordaTor.MSCab (MSCabPatch) with the same callback.
            string to = Path.Combine(m_dir, "calvi");
            // global:: reaches the NordaTor namespace without the alias, which is the copy built
            // into CalviRioDll.
            Assert.True(global::NordaTor.MSCab.ExtractCabFile(m_cab, to));
            Assert.Equal("cabinet world", File.ReadAllText(Path.Combine(to, "sub", "b.txt")));
        }

    }

}
