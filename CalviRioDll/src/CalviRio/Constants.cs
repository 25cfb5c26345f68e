/*
 * Holds the program's static settings. ProductCode picks an entry from
 * ProductInfoType.ProductInfoDict, and the branding, service-name, update-URL and registry-root
 * properties read that entry each time they are accessed, so they change whenever ProductCode
 * changes. IsMsp reads a mode value from the company registry root once and caches it. Its setter
 * can store the mode and switch ProductCode, and the MSP wording ("Customer" instead of
 * "Organization") and product names follow from that. The type also holds registry value names,
 * default ports, login result strings and trial device-count lookups.
 */
using System;
using Microsoft.Win32;


namespace CalviRio
{
	public static class Constants 
	{
		/// <summary>
		/// True only for a 32-bit process (IntPtr.Size 4) on Windows NT where
		/// PROCESSOR_ARCHITEW6432 equals "AMD64", compared case-sensitively. If the variable is
		/// unset, Compare against null is nonzero, so the result is false.
		/// </summary>
		public static readonly bool IsWow64Process = IntPtr.Size == 4 && Environment.OSVersion.Platform == PlatformID.Win32NT && string.Compare(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"), "AMD64", false) == 0;

        // for branding
        //**************************************************
        public static string CompanyNameForRegistry
        {
            get { return ProductInfo.CompanyNameForRegistry; }
        }

        public static string CompanyNameForDirectories
        {
            get { return ProductInfo.CompanyNameForDirectories; }
        }

        // Release info settings
        //***********************

        public static ProductCodeType ProductCode = ProductCodeType.QuestIxnoTraIT;
        /// <summary>
        /// Looked up on every access, so code reading it after ProductCode changes gets the new
        /// entry. A ProductCode with no dictionary entry makes this throw.
        /// </summary>
        public static ProductInfoType ProductInfo { get { return ProductInfoType.ProductInfoDict[ProductCode]; } }
        public static string PatchUpdateUrl { get { return ProductInfo.PatchUpdateUrlServer + ProductInfo.PatchUpdateUrlFolder; } }
        public static string PerspectiveProductGuid { get { return ProductInfo.ServerGuid; } }
        public static string PerspectiveProductStudioGuid { get { return ProductInfo.StudioGuid; } }
        public static string PerspectiveProductAgentGuid { get { return ProductInfo.AgentGuid; } }

        public static readonly string ViewerName = "Studio";
        public static readonly string PlatformName = "Server";
        public static readonly string AgentName = "Agent";

        /// <summary>
        /// The other registry roots build on this path. For example, RegistryRootPlatform is this
        /// path plus "\" plus ProductNameForRegistry plus " Server".
        /// </summary>
        public static string RegistryRootCompany { get { return "HKEY_LOCAL_MACHINE\\SOFTWARE\\" + CompanyNameForRegistry; } }
        public static string RegistryRootPlatform { get { return RegistryRootCompany + "\\" + ProductInfo.ProductNameForRegistry + " " + PlatformName; } }
        public static string RegistryRootAgent { get { return RegistryRootCompany + "\\" + ProductInfo.ProductNameForRegistry + " " + AgentName; } }
        public static string RegistryRootLocalMachineViewer {get { return RegistryRootCompany + "\\" + ProductInfo.ProductNameForRegistry + " " + ViewerName; } }
        /// <summary>
        /// This is the only root under HKEY_CURRENT_USER, so viewer settings can differ per user.
        /// The other roots sit under HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string RegistryRootUserViewer {get { return "HKEY_CURRENT_USER\\SOFTWARE\\" + CompanyNameForRegistry + "\\" + ProductInfo.ProductNameForRegistry + " " + ViewerName; } }
        public static readonly string RegAutoPatch = "AutoPatch";
        public static readonly string RegKeyUserName = "Username";
        public static readonly string RegKeyPassword = "Password";
        public static readonly string RegKeyHost = "Host";
        public static readonly string RegKeyPort = "Port";
        public static readonly string RegKeyHttpsPort = "HttpsPort";
        public static readonly string RegKeySaveSettings = "SaveSettings";
        public static readonly string RegKeySecured = "Secured";
        public static readonly string RegKeyCurrentVersion = "CurrentVersion";
        public static readonly string RegKeySessionKey = "SessionKey";
        public static readonly string RegKeyBuyUrl = "BuyURL";

        public static readonly string RegKeyServerAddress = "ServerAddress";
        public static readonly string RegKeyAgentEncryptionMode = "AgentEncryptionMode";
        public static readonly string RegKeyServerInstanceName = "ServerInstanceName";
        public static readonly string RegKeyTunnelServerAddress = "TunnelServerAddress";
        public static readonly string RegKeyTunnelEncryptionMode = "TunnelEncryptionMode";

        public static readonly string RegKeySiteNo = "SiteNo";
        public static readonly string RegKeySiteId = "SiteId";
        public static readonly string RegKeyMode = "PerspectiveMode";
        public static readonly string RegKeyLicense = "License";

        public static readonly string RegKeyDataPath = "DataPath";
        public static readonly string RegKeyDbProvider = "DbProvider";
        public static readonly string RegKeyDbStore = "DbStore";

        public static readonly string RegKeyAppSettings = "AppSettings";
        public static readonly string RegKeyProxySettings = "ProxySettings";

        public static readonly string RegKeyModuleName = "ModuleName";

        public static readonly string HttpHeaderNamePerspectiveVersion = "PtPerspectiveVersion";

        /// <summary>
        /// Set once during type initialization from the ProductInfo of the ProductCode at that
        /// moment. It does not follow later ProductCode changes the way the properties do.
        /// </summary>
        public static readonly string DefaultDBPath = ProductInfo.DefaultDbPath;
        public static readonly string LoginInvalid = "Invalid";
        public static readonly string LoginSuccess = "Success";
        public static readonly string LoginRestart = "RestartLogin";
        public static readonly string ProcessRestart = "ProcessRestart";


        public static string AgentServiceName { get { return ProductInfo.AgentServiceName; } }
        public static string PlatformServiceName { get { return ProductInfo.ServerServiceName; } }
        public static readonly string PKey = "<PRODUCT_KEY_PLACEHOLDER>";

        //Conditional Branding

        private static string MspMode = null;

        public static string AnOrganization
        {
            // Reading IsMsp here can trigger the registry read the first time.
            get { return (IsMsp) ? ("a Customer") : ("an Organization"); }
        }

        public static string Organization
        {
            get { return (IsMsp) ? ("Customer") : ("Organization"); }
        }

        public static string Organizations
        {
            get { return (IsMsp) ? ("Customers") : ("Organizations"); }
        }

        public static string DefaultOrganizationName
        {
            get { return "Default " + Organization; }
        }

        public static string QuarantineOrganizationName
        {
            get { return "Quarantine Agents"; }
        }

        // Release info settings
        //***********************
        public static string BrandedCompanyName = CompanyName;


        public static string ProductNameOnly
        {
            // Empty only when MSP mode is on and BrandedCompanyName differs from CompanyName. In
            // that case the branded name stands in for the product name.
            get { return (IsMsp && BrandedCompanyName != CompanyName) ? ("") : (ProductInfo.ProductName); }
        }

        public static string ProductName
        {
            // For example, in MSP mode this returns BrandedCompanyName. Otherwise it returns
            // ProductNameOnly, which is ProductInfo.ProductName whenever IsMsp is false.
            get { return (IsMsp) ? BrandedCompanyName : ProductNameOnly; }
        }

        public static string AProductName
        {
            get { return "a " + ProductName; }
        }

        public static string CompanyName
        {
            get { return ProductInfo.CompanyName; }
        }
        public static string LongCompanyName
        {
            get { return ProductInfo.LongCompanyName; }
        }
        public static string FullProductName
        {
            // Trim removes the trailing space left when ProductNameOnly is empty. For example,
            // with branded name "X" in MSP mode the result is "X". With MSP off it is "X "
            // followed by the product name.
            get { return (CompanyName != BrandedCompanyName) ? ((BrandedCompanyName + " " + ProductNameOnly).Trim()) : ProductInfo.FullProductName; }
        }

        public static readonly string Group = "Group";
        public static readonly string Groups = "Groups";

        public static readonly string APolicy = "a Policy";
        public static readonly string Policy = "Policy";
        public static readonly string Policies = "Policies";

        public static readonly string AnAgent = "an Agent";
        public static readonly string Agent = "Agent";
        public static readonly string Agents = "Agents";

        public static readonly string AReport = "a Report";
        public static readonly string Reports = "Reports";
        public static readonly string Report = "Report";

        public static readonly string HelpFile = "nmshelp.chm";

        public static bool IsMsp
        {
            get
            {
                if (MspMode == null)
                {
                    // The default "" is returned when the value is absent. If the stored value is
                    // not a string, `as` yields null, so MspMode stays null and the registry is
                    // read again on the next access.
                    MspMode = WindowsUtility.GetRegistryValue(RegistryRootCompany, RegKeyMode, "") as string;
                }
                // The match ignores case, so "MSP" counts. A null MspMode does not match, so the
                // result is false.
                return (String.Compare(MspMode, "msp", true) == 0);
            }

            set
            {
                // Only these two codes store the mode. For example, with QuestIxnoTraMsp, setting
                // false writes "" and then switches ProductCode to IxnoTraPerspective. A later set
                // to true then skips this block, so MspMode stays "" and ProductCode stays
                // IxnoTraPerspective.
                if (ProductCode == ProductCodeType.QuestIxnoTraMsp || ProductCode == ProductCodeType.QuestNetworkManagementSystem)
                {
                    MspMode = (value) ? ("msp") : ("");
                    WindowsUtility.SetRegistryValue(RegistryRootCompany, RegKeyMode, MspMode, RegistryValueKind.String);
                }
                // Switching ProductCode changes ProductInfo, and with it branding, service names
                // and registry roots. This must run after MspMode is assigned above, because it
                // reads that value. For IxnoTraPerspective the code is chosen from whatever mode
                // is already cached.
                if (ProductCode == ProductCodeType.QuestIxnoTraMsp || ProductCode == ProductCodeType.IxnoTraPerspective)
                {
                    ProductCode = (String.Compare(MspMode, "msp", true) == 0) ? (ProductCodeType.QuestIxnoTraMsp) : (ProductCodeType.IxnoTraPerspective);
                }
            }
        }

        public static readonly ushort DefaultPlatformHttpsPort = 5053;
        public static readonly ushort DefaultPlatformPort = 5054;
        public static readonly ushort DefaultTunnelPort = 5055;
        public static readonly ushort DefaultHttpsPlatformPort = 5053;

        public static String DNCDEVREGLIC = "<REGISTRATION_LICENSE_PLACEHOLDER>";

        public static readonly string SolneLioWebUrl = "/PTWEBSERVICE/SERVICE.ASMX";						//web service url
        public static readonly string ToolSuiteGuid = "{74B4F7ED-8579-44FC-9E11-3904897F75E4}";				//tool suite guid
        public static int TrialModeMaximumDeviceCount = 20;
        public static string TrialModeKey250 = "<TRIAL_KEY_250_PLACEHOLDER>";
        public static string TrialModeKey2500 = "<TRIAL_KEY_2500_PLACEHOLDER>";
        public static int TrialModeDeviceCount()
        {
            string iMaxtrialDeviceCount = string.Empty;
            int iReturnValue = TrialModeMaximumDeviceCount;
            // The fallback "20" goes through Decrypt like a stored value. The cast requires the
            // registry value to be a string.
            string encryptedMaxTrialCount = (string)WindowsUtility.GetRegistryValue(RegistryRootCompany, "MaxTrialCount", TrialModeMaximumDeviceCount.ToString());
            // A blank stored value skips decryption and falls through to the default count.
            if (encryptedMaxTrialCount.Trim() != string.Empty)
            {
                iMaxtrialDeviceCount = PtUtility.CryptoFunc.Decrypt(encryptedMaxTrialCount);
                // TryParse overwrites iReturnValue with 0 when parsing fails. That is why the
                // final return uses the field, not this variable.
                if (int.TryParse(iMaxtrialDeviceCount, out iReturnValue))
                {
                    return iReturnValue;
                }
            }

            return TrialModeMaximumDeviceCount;
        }

        public static int TrialModeDeviceCount(string trialStaticKey)
        {
            int maxtrialDeviceCount = 0;
            // The key must match exactly, case-sensitively. Any other key, including null, gives
            // 0.
            if (trialStaticKey == TrialModeKey250)
                maxtrialDeviceCount = 250;
            else if (trialStaticKey == TrialModeKey2500)
                maxtrialDeviceCount = 2500;

            return maxtrialDeviceCount;
        }


    }
}
