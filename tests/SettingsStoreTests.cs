/*
 * Round-trips the settings stores. Each test writes values through ClientConfiguration,
 * ServerConfiguration and its editor, BinManager or PtCore.Settings, then reads them back through
 * a fresh instance or a different store form and asserts they match. Most tests loop over a
 * registry path under the current user and an XML file in a per-instance temp folder, so the same
 * assertions cover both back ends. The constructor and Dispose delete the registry subtree, and
 * Dispose also removes the temp folder, so each test starts and ends without leftover state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Security.AccessControl;
using System.Security.Principal;
using CalviRio;
using Microsoft.Win32;
using Xunit;

// The tests share this machine's registry and the platform module of tests/bin.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalviRio.Tests
{
    /// <summary>
    /// The settings stores, through the configuration classes as the launcher uses them.
    /// </summary>
    public class SettingsStoreTests : IDisposable
    {
        /// <summary>
        /// Registry root for the stores under test. Subkeys such as \Agent, \Server and \PtCore sit
        /// beneath it, so deleting this one tree clears them all.
        /// </summary>
        const string RegistryStore = @"HKEY_CURRENT_USER\SOFTWARE\CalviRio Tests";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder name and
        /// XML files never collide. The folder only exists once a test or a store creates it.
        /// </summary>
        readonly string mFolder = Path.Combine(Path.GetTempPath(), "calvirio-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsStoreTests()
        {
            // Passing false suppresses the exception for a missing key, so this works on a first
            // run and after an aborted earlier run alike.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\CalviRio Tests", false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\CalviRio Tests", false);
            // Guarded because tests that use only the registry never create the folder.
            if (Directory.Exists(mFolder))
                Directory.Delete(mFolder, true);
        }

        [Fact]
        public void ClientConfiguration_SavedAndLoaded_InRegistryAndXml()
        {
            // The first entry is a registry path and the second an XML file path. The same
            // ClientConfiguration code is expected to pick the back end from the form of the
            // string.
            foreach (string store in new string[] { RegistryStore + @"\Agent", Path.Combine(mFolder, "agent.xml") })
            {
                // Repeating this on the second pass does nothing, because CreateDirectory accepts
                // an existing folder.
                Directory.CreateDirectory(mFolder);
                ClientConfiguration cc = new ClientConfiguration(ProductModule.AgentService, store);
                cc.Host = "platform.local";
                cc.Port = 6054;
                cc.Username = "agent";
                cc.Password = "secret";
                cc.Secured = true;
                cc.SaveSettings = true;
                cc.SiteNo = 3;
                cc.SiteId = "North";
                cc.Save();

                // The password is kept encrypted.
                Assert.NotEqual("secret", ClientConfiguration.GetAppSettingsParameter(store, Constants.RegKeyPassword));

                // A new instance forces a real read from the store instead of reusing the values
                // held in memory.
                ClientConfiguration loaded = new ClientConfiguration(ProductModule.AgentService, store);
                Assert.Equal("platform.local", loaded.Host);
                Assert.Equal(6054, loaded.Port);
                Assert.Equal("agent", loaded.Username);
                Assert.Equal("secret", loaded.Password);
                Assert.True(loaded.Secured);
                // ClientProtocol is never set here; it is expected to follow Secured, so Secured =
                // true must read back as Https.
                Assert.Equal(ClientProtocol.Https, loaded.ClientProtocol);
                Assert.True(loaded.SaveSettings);
                Assert.Equal(3, loaded.SiteNo);
                Assert.Equal("North", loaded.SiteId);

                // An emptied value is removed from the store.
                loaded.Username = "";
                // Only the listed key is written. The following assertion accepts either null or
                // an empty string for the removed value.
                loaded.Save(new string[] { Constants.RegKeyUserName });
                Assert.True(string.IsNullOrEmpty(ClientConfiguration.GetAppSettingsParameter(store, Constants.RegKeyUserName)));
            }
        }

        [Fact]
        public void ServerConfiguration_SavedAndLoaded_InRegistryAndXml()
        {
            string registry = RegistryStore + @"\Server";
            string xml = Path.Combine(mFolder, "server.xml");

            // The editor writes straight into the registry store; the ServerConfiguration built
            // below reads those values back.
            ServerConfigurationEditor e = ServerConfiguration.GetEditor(registry);
            e.SetServerAddress(new string[] { "127.0.0.1:6001", "[::1]:6001" });
            e.SetDataStore(ServerConfiguration.DbProvider.MSSqlServer, "PerspectiveDb");
            e.SetTunnelServerAddress(new IPEndPoint[] { new IPEndPoint(IPAddress.Loopback, 6055) });
            e.SetTunnelEncryptionMode(ServerConfiguration.EncryptionMode.SSL);
            e.SetIsSecured(true);
            e.SetDislayVersion("4.7.2");

            // Written to the registry in one form and read back through another.
            ServerConfiguration sc = new ServerConfiguration(registry);
            // Copies the configuration loaded from the registry into the XML file. The loop then
            // checks both the source instance and a fresh load from XML.
            Assert.True(sc.Save(xml));

            foreach (ServerConfiguration loaded in new ServerConfiguration[] { sc, new ServerConfiguration(xml) })
            {
                // The port is derived from the addresses. Both entries end in :6001, including the
                // bracketed IPv6 form, so their common port is 6001.
                Assert.Equal(6001, loaded.GetServerPort());
                Assert.Equal(new string[] { "127.0.0.1:6001", "[::1]:6001" }, loaded.ServerAddress);
                Assert.Equal(ServerConfiguration.DbProvider.MSSqlServer, loaded.DatabaseProvider);
                Assert.Equal("PerspectiveDb", loaded.DataStore);
                Assert.Equal(new IPEndPoint[] { new IPEndPoint(IPAddress.Loopback, 6055) }, loaded.TunnelServerAddress);
                Assert.Equal(ServerConfiguration.EncryptionMode.SSL, loaded.TunnelEncryptionMode);
                Assert.True(loaded.IsSecured);
                Assert.Equal("4.7.2", loaded.CurrentVersion);
            }
        }

        [Fact]
        public void ServerConfigurationEditor_ServerPort_FollowsTheStoredAddresses()
        {
            foreach (string store in new string[] { RegistryStore + @"\Server", Path.Combine(mFolder, "server.xml") })
            {
                ServerConfigurationEditor e = ServerConfiguration.GetEditor(store);
                e.SetServerAddress(new string[] { "127.0.0.1:6001", "*:6001" });
                // The wildcard host "*" still yields its port, so both entries agree on 6001.
                Assert.Equal(6001, e.GetServerPort());

                Assert.True(e.SetServerPort(6002));
                // SetServerPort rewrites the port of every stored address and keeps each host part
                // as it was.
                Assert.Equal(new string[] { "127.0.0.1:6002", "*:6002" }, e.GetServerAddress());

                // Addresses on different ports do not agree on one.
                e.SetServerAddress(new string[] { "127.0.0.1:6001", "*:6003" });
                // Zero means there is no single port, since 6001 and 6003 disagree.
                Assert.Equal(0, e.GetServerPort());
            }
        }

        [Fact]
        public void ServerConfigurationEditor_AutoPatchAndSetupId_InRegistryAndXml()
        {
            foreach (string store in new string[] { RegistryStore + @"\Server", Path.Combine(mFolder, "server.xml") })
            {
                // A store without an instance name gives the product's own id.
                ServerConfigurationEditor e = ServerConfiguration.GetEditor(store);
                // In the freshly emptied store this falls back to
                // Constants.PerspectiveProductGuid.
                Assert.Equal(Constants.PerspectiveProductGuid, e.GetProductSetupId());

                // AutoPatch reads true when nothing has been stored yet, and each Set call reports
                // success before the value is read back.
                Assert.True(e.GetAutoPatch());
                Assert.True(e.SetAutoPatch(false));
                Assert.False(e.GetAutoPatch());
                Assert.True(e.SetAutoPatch(true));
                Assert.True(e.GetAutoPatch());
            }

            // The registry store's security cannot be set on a key that is not there.
            RegistryAccessRule rule = new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), RegistryRights.FullControl, AccessControlType.Allow);
            // The subkey was never created, so AddRegistryAce returns false instead of creating
            // the key to attach the rule.
            Assert.False(Win32Security.AddRegistryAce(Registry.CurrentUser, @"SOFTWARE\CalviRio Tests\Missing", rule));
        }

        [Fact]
        public void ProductInfo_EachEditionNamesItsOwnCode()
        {
            // Every dictionary entry must carry its own key as its Product, so a lookup by code
            // yields the matching edition.
            foreach (KeyValuePair<ProductCodeType, ProductInfoType> edition in ProductInfoType.ProductInfoDict)
                Assert.Equal(edition.Key, edition.Value.Product);
        }

        [Fact]
        public void RegistryValueNames_MatchWithoutRegardToCase()
        {
            string store = RegistryStore + @"\Server";
            // BinManager writes "ModuleVersion"; the server configuration reads "moduleVersion".
            WindowsUtility.SetRegistryValue(store + @"\BinManager", "ModuleVersion", "4.7.5", RegistryValueKind.String);
            Assert.Equal("4.7.5", new ServerConfiguration(store).CurrentVersion);

            // SetDislayVersion must overwrite the existing value despite the case difference
            // rather than add a second one. Assert.Single checks that one value remains, and the
            // all-capitals read shows that lookup ignores case too.
            new ServerConfigurationEditor(store).SetDislayVersion("4.7.6");
            Assert.Single(WindowsUtility.GetRegistryValues(store + @"\BinManager"));
            Assert.Equal("4.7.6", WindowsUtility.GetRegistryValue(store + @"\BinManager", "MODULEVERSION", null));
        }

        [Fact]
        public void BinManager_RecordsVersionAndFolder()
        {
            // Captured first so the finally block can restore it, because BinManager's records lie
            // outside the per-test registry tree and Dispose does not clear them.
            string version = BinManager.GetCurrentVersion(ProductModule.Viewer);
            // The folder sits beside the assembly that holds BinManager. An empty
            // PtPlatformClient.dll is written into it before SetBinFolder is called.
            string folder = Path.Combine(Path.GetDirectoryName(typeof(BinManager).Assembly.Location), "StudioTest");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "PtPlatformClient.dll"), "");
            try
            {
                // Version 0.0.1 starts unrecorded. After SetBinFolder it exists, and
                // CreateBinFolder returns the recorded folder instead of a new one.
                Assert.False(BinManager.VersionExists(ProductModule.Viewer, "0.0.1"));
                Assert.True(BinManager.SetBinFolder(ProductModule.Viewer, folder, "0.0.1"));
                Assert.Equal(folder, BinManager.GetBinFolder(ProductModule.Viewer, "0.0.1"));
                Assert.True(BinManager.VersionExists(ProductModule.Viewer, "0.0.1"));
                Assert.Equal(folder, BinManager.CreateBinFolder(ProductModule.Viewer, "0.0.1"));

                // One folder holds one version: the new record replaces the old one.
                BinManager.SetBinFolder(ProductModule.Viewer, folder, "0.0.2");
                // Recording 0.0.2 on the same folder drops the 0.0.1 record.
                Assert.Null(BinManager.GetBinFolder(ProductModule.Viewer, "0.0.1"));

                Assert.True(BinManager.SetCurrentVersion(ProductModule.Viewer, "0.0.2"));
                Assert.Equal("0.0.2", BinManager.GetCurrentVersion(ProductModule.Viewer));
                // Without a version argument, GetBinFolder resolves through the current version,
                // which is now 0.0.2.
                Assert.Equal(folder, BinManager.GetBinFolder(ProductModule.Viewer));
                // "0.2" has no recorded folder, so it cannot become the current version.
                Assert.False(BinManager.SetCurrentVersion(ProductModule.Viewer, "0.2"));
            }
            finally
            {
                // Removes the 0.0.2 record and puts ModuleVersion back as it was, leaving the
                // machine's BinManager state unchanged by the test.
                string db = Constants.RegistryRootLocalMachineViewer + @"\BinManager";
                WindowsUtility.DeleteRegistryValue(db, "ModuleBinFolder.0.0.2");
                // A null original means no current version was stored, so the value is deleted
                // rather than reset.
                if (version == null)
                    WindowsUtility.DeleteRegistryValue(db, "ModuleVersion");
                else
                    BinManager.SetCurrentVersion(ProductModule.Viewer, version);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void PtCoreSettings_SavedAndLoaded()
        {
            string store = RegistryStore + @"\PtCore";
            PtCore.Settings settings = new PtCore.Settings();
            settings.Username = "viewer";
            settings.Password = "secret";
            settings.Host = "platform.local";
            settings.Port = 6054;
            settings.Secured = true;
            settings.SaveSettings = true;
            // Stored under the test tree, so Dispose removes it.
            settings.SaveToRegistry(store);
            // The raw stored value differs from the plain text, which shows the password is kept
            // encrypted.
            Assert.NotEqual("secret", WindowsUtility.GetRegistryValue(store, "Password", null));

            PtCore.Settings loaded = new PtCore.Settings();
            loaded.LoadFromRegistry(store);
            Assert.Equal("viewer", loaded.Username);
            Assert.Equal("secret", loaded.Password);
            // PlatformName joins the host and the port with a colon.
            Assert.Equal("platform.local:6054", loaded.PlatformName);
            Assert.True(loaded.Secured);
            Assert.True(loaded.SaveSettings);
        }

        [Fact]
        public void ReSpawnProcess_KeepsTheLaunchersOwnArguments()
        {
            // The add list names arguments to append, and the remove list names arguments to drop.
            string[] add = new string[] { "RestartAgentService" };
            string[] remove = new string[] { "AgentService" };
            // The executable path and "AgentService" are dropped, "Debug" is kept,
            // "RestartAgentService" is appended, and each argument is quoted. In the mono-service
            // case, everything up to and including the executable goes as well, and the
            // slash-prefixed "/AgentService" still matches the remove list.
            Assert.Equal("\"Debug\" \"RestartAgentService\"",
                WindowsUtility.GetReSpawnArguments(new string[] { "/opt/CalviRio.exe", "AgentService", "Debug" }, "/opt/CalviRio.exe", add, remove));
            // Under mono-service the host and its options come first.
            Assert.Equal("\"Debug\" \"RestartAgentService\"",
                WindowsUtility.GetReSpawnArguments(new string[] { "/usr/lib/mono/4.5/mono-service.exe", "-l:/tmp/agent.lock", "/opt/CalviRio.exe", "/AgentService", "Debug" }, "/opt/CalviRio.exe", add, remove));
            // With null add and remove lists, every argument after the executable passes through
            // unchanged apart from quoting.
            Assert.Equal("\"Viewer\"", WindowsUtility.GetReSpawnArguments(new string[] { "/opt/CalviRio.exe", "Viewer" }, "/opt/CalviRio.exe", null, null));
        }
    }
}
