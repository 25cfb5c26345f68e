/*
 * Builds an in-memory table of branding and deployment settings keyed by ProductCodeType, with one
 * ProductInfoType per edition. The static constructor calls Init before any static member is first
 * used, so ProductInfoDict is already filled with five entries when callers reach it. Init is
 * public and can be called again to rebuild the table from scratch. Each entry is a bag of public
 * fields: display names, registry and directory names, Windows service names, installer GUIDs,
 * patch-server URL parts, help links and branding image paths. Nothing in this file reads those
 * values back; lookups go straight through the public dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;
using System.ServiceProcess;
using System.Security.Cryptography;

namespace CalviRio
{
    /// <summary>
    /// Each instance holds one edition's settings as mutable public fields with no validation. Any
    /// code holding an entry can change it, and the change lasts until Init runs again and replaces
    /// the object.
    /// </summary>
    public class ProductInfoType
    {
        /// <summary>
        /// This is the key under which Init files the instance. The constructor sets it, and Init
        /// sets it again to the same value, so for the five built entries it matches the dictionary
        /// key.
        /// </summary>
        public ProductCodeType Product;
        /// <summary>
        /// Lower-case tag per edition. QuestIxnoTraMsp and IxnoTraPerspective use the same tag, so
        /// the tag alone does not pick out a single entry.
        /// </summary>
        public string ReleaseConfiguration;
        public string CompanyName;
        public string LongCompanyName;
        public string ProductName;
        public string FullProductName;
        /// <summary>
        /// The three company-name variants can differ within one entry. In
        /// QuestNetworkManagementSystem the registry, directory and install-directory names match.
        /// In QuestIxnoTraIT the registry and directory names share one value and the
        /// install-directory name has another. Use the variant that matches the place being named.
        /// </summary>
        public string CompanyNameForRegistry;
        public string CompanyNameForDirectories;
        public string CompanyNameForInstallDirectories;

        /// <summary>
        /// Windows service names for the server and agent. QuestIxnoTraMsp and IxnoTraPerspective
        /// share both names, so those two editions address the same services; every other entry has
        /// its own pair.
        /// </summary>
        public string ServerServiceName;
        public string AgentServiceName;

        /// <summary>
        /// Braced GUID strings. Within each entry the three GUIDs differ only in their final hex
        /// digit: D for server, E for studio and F for agent. Entries differ from each other in the
        /// digit before that one, and QuestIxnoTraMsp and IxnoTraPerspective share one set. A new
        /// edition needs a distinct set unless it should resolve to the same installed components.
        /// </summary>
        public string ServerGuid;
        public string StudioGuid;
        public string AgentGuid;

        /// <summary>
        /// The patch location is kept in pieces: a server base ending in a slash, a folder name and
        /// a product name. The product part is stored twice, percent-encoded and plain. For
        /// example, nms%20server and nms server differ only in %20, the encoding of a space, so the
        /// two fields must be edited together.
        /// </summary>
        public string PatchUpdateUrlServer;
        public string PatchUpdateUrlFolder;
        public string PatchUpdateUrlProduct;
        public string PatchUpdateUrlProductUrlDecoded;

        /// <summary>
        /// Holds the same text in all five entries.
        /// </summary>
        public string PatchGroupNameForQa;

        public string CertificatePassword;
        public string EncryptedCertificatePassword;

        /// <summary>
        /// UrlMain holds a bare host name with no scheme. The other Url fields hold full URLs, a
        /// mailto link or null, so a scheme has to be added before UrlMain can be opened as a web
        /// address.
        /// </summary>
        public string UrlMain;
        public string UrlPt360Download;
        public string UrlFullDownload;
        public string UrlSupportForums;
        public string UrlTrafficAnalysisSupport;
        public string UrlJflowSetup;
        public string UrlPtFlowSetup;
        public string UrlTechSupport;
        /// <summary>
        /// Null in three of the five entries and a mailto link in the other two, so readers must
        /// check for null before building a link from it.
        /// </summary>
        public string UrlBuyUrl;

        /// <summary>
        /// True only for QuestIxnoTraMsp and IxnoTraPerspective. These are the same two entries
        /// that have a non-null UrlBuyUrl and that share services and GUIDs.
        /// </summary>
        public bool MspExists;

        public string ProductNameForRegistry;
        public string ProductNameForVersionInfo;
        public string ProductNameForDirectories;
        /// <summary>
        /// FullProductNameForInstallerWithR is the installer name with RegistrationSymbol added
        /// where the entry uses one. In four of the five entries the two fields hold equal text.
        /// </summary>
        public string FullProductNameForInstaller;
        public string FullProductNameForInstallerWithR;
        public string FullProductNameForShortcuts;
        /// <summary>
        /// A relative name with no drive or separator. Three entries use the same value, so it does
        /// not tell editions apart on its own.
        /// </summary>
        public string DefaultDbPath;
        /// <summary>
        /// Built once per Init call from the current clock year. A process that runs across a year
        /// end keeps the old year until Init runs again.
        /// </summary>
        public string CopyrightText;
        public string SupportEmail;

        /// <summary>
        /// Relative paths beginning with ~/, not absolute URLs.
        /// </summary>
        public string LogoImageUrl;
        public string BackgroundImageUrl;

        /// <summary>
        /// In all five entries this holds the same text as FullProductNameForShortcuts, but as a
        /// separate literal, so editing one does not change the other.
        /// </summary>
        public string SetupExeFullProductName;
        public string ExpertAssistVersion;

        /// <summary>
        /// Public and writable. Init replaces the whole dictionary rather than clearing it, so a
        /// reference a caller stored earlier keeps pointing at the previous objects.
        /// </summary>
        public static Dictionary<ProductCodeType, ProductInfoType> ProductInfoDict;
        /// <summary>
        /// The escape is the registered sign. Static field initializers run before the static
        /// constructor body, so this value is set when Init concatenates it. Changing it later
        /// affects only names built by a later Init call.
        /// </summary>
        public static string RegistrationSymbol = "\u00AE";

        /// <summary>
        /// Private, so Init is the only place entries are created. It records the key and leaves
        /// every other field at its default, null or false, until Init fills it.
        /// </summary>
        private ProductInfoType(ProductCodeType brand)
        {
            this.Product = brand;
        }

        /// <summary>
        /// Runs once, on first use of any static member, and fills the table so lookups never see a
        /// null ProductInfoDict. An exception thrown here would surface as
        /// TypeInitializationException and leave the type unusable for the rest of the process.
        /// </summary>
        static ProductInfoType()
        {
            Init();
        }

        public static void Init()
        {
            // The field points at the new, empty dictionary before any entry is added. Until Init
            // returns, readers of ProductInfoDict see a partly built table.
            ProductInfoDict = new Dictionary<ProductCodeType, ProductInfoType>();

            // Indexer assignment adds or overwrites. Repeating a key here would silently replace
            // the earlier object, whereas Add would throw.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp] = new ProductInfoType(ProductCodeType.QuestIxnoTraMsp);
            ProductInfoDict[ProductCodeType.SolneLioPerspective] = new ProductInfoType(ProductCodeType.SolneLioPerspective);
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem] = new ProductInfoType(ProductCodeType.QuestNetworkManagementSystem);
            ProductInfoDict[ProductCodeType.IxnoTraPerspective] = new ProductInfoType(ProductCodeType.IxnoTraPerspective);
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT] = new ProductInfoType(ProductCodeType.QuestIxnoTraIT);

            // Blocks are filled in a different order from the one the entries were created in.
            // Only the keys matter, so the order of the blocks can change freely.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].Product = ProductCodeType.QuestNetworkManagementSystem;
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ReleaseConfiguration = "quest";

            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].CompanyName = "Zentrix";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].LongCompanyName = "Zentrix Systems";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].CompanyNameForInstallDirectories = "Quest Software";
            // This entry's ProductName, FullProductName and the WithR installer name include
            // RegistrationSymbol. FullProductNameForInstaller and FullProductNameForShortcuts hold
            // the same words without it, so keep these pairs aligned when renaming.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ProductName = "Foglight" + RegistrationSymbol + " NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].FullProductName = "Zentrix Foglight" + RegistrationSymbol + " NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].FullProductNameForInstaller = "Quest Foglight NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].FullProductNameForInstallerWithR = "Quest Foglight" + RegistrationSymbol + " NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].FullProductNameForShortcuts = "Quest Foglight NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].CompanyNameForRegistry = "Quest Software";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].CompanyNameForDirectories = "Quest Software";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ServerServiceName = "QuestNmsServer";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].AgentServiceName = "QuestNmsAgent";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ServerGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68878D}";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].StudioGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68878E}";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].AgentGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68878F}";
            // The patch server base is the same in all five entries; only the folder and product
            // parts tell the editions apart.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].PatchUpdateUrlServer = "http://patcher.alpha-vendor.example/";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].PatchUpdateUrlFolder = "quest-patches";
            // No other entry uses this folder or this product pair, so this entry's patch location
            // is unique.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].PatchUpdateUrlProduct = "nms%20server";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].PatchUpdateUrlProductUrlDecoded = "nms server";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].PatchGroupNameForQa = "QA";

            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlMain = "beta-vendor.example";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlPt360Download = "http://download.alpha-vendor.example/download/IxnoTra_pt360_Tool_Suite_setup.exe";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlFullDownload = "http://www.beta-vendor.example/foglight-network-management-system/";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlSupportForums = "https://support.beta-vendor.example/SUPPORT/index?page=home";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlTrafficAnalysisSupport = "https://support.beta-vendor.example/SUPPORT/index?page=home";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlJflowSetup = "https://support.beta-vendor.example/SUPPORT/index?page=home";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlPtFlowSetup = "https://support.beta-vendor.example/SUPPORT/index?page=home";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlTechSupport = "https://support.beta-vendor.example/SUPPORT/index?page=home";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].UrlBuyUrl = null;
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].MspExists = false;

            // The directory and registry product names are equal within each of the five entries,
            // but ProductNameForVersionInfo may differ; here it is longer than the directory name.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ProductNameForDirectories = "NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ProductNameForRegistry = "NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ProductNameForVersionInfo = "Foglight NMS";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].DefaultDbPath = "NMSDB";
            // The company text here is a literal rather than a read of LongCompanyName, so the two
            // do not follow each other. In all five entries the literal equals that entry's
            // LongCompanyName.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].CopyrightText = "2006-" + DateTime.Now.Year + " Zentrix Systems, All Rights Reserved.";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].SupportEmail = "FoglightNmsSupport@beta-vendor.example";

            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].LogoImageUrl = "~/branding/logo.png";
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].BackgroundImageUrl = "~/branding/background.png";

            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].SetupExeFullProductName = "Quest Foglight NMS";
            // Holds the same value in all five entries. It is a plain string, so any comparison
            // against it is textual unless the caller parses it.
            ProductInfoDict[ProductCodeType.QuestNetworkManagementSystem].ExpertAssistVersion = "8.2.1.38";

            // This block and the IxnoTraPerspective block set the same service names, GUIDs, patch
            // folder and patch product. Both editions therefore point at the same installed
            // services and the same patch location, so keep those fields identical in both blocks.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].Product = ProductCodeType.QuestIxnoTraMsp;
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ReleaseConfiguration = "ixnotra";

            // CompanyName here differs from IxnoTraPerspective's, even though most of the
            // install-related fields match that entry.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].CompanyName = "Zentrix";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].LongCompanyName = "Zentrix Systems";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].CompanyNameForInstallDirectories = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ProductName = "IxnoTra MSP";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].FullProductName = "Zentrix IxnoTra MSP";
            // Both installer names hold the same text as IxnoTraPerspective's installer names, not
            // this entry's own ProductName, and neither includes RegistrationSymbol.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].FullProductNameForInstaller = "IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].FullProductNameForInstallerWithR = "IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].FullProductNameForShortcuts = "IxnoTra MSP";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].CompanyNameForRegistry = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].CompanyNameForDirectories = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ServerServiceName = "IxnoTraPerspectiveServer";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].AgentServiceName = "IxnoTraPerspectiveAgent";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ServerGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876D}";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].StudioGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876E}";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].AgentGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876F}";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].PatchUpdateUrlServer = "http://patcher.alpha-vendor.example/";
            // This folder is shared with the IxnoTraPerspective and SolneLioPerspective editions
            // only through the product part of the URL. The folder itself is shared with
            // IxnoTraPerspective alone.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].PatchUpdateUrlFolder = "patches";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].PatchUpdateUrlProduct = "perspective%20server";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].PatchUpdateUrlProductUrlDecoded = "perspective server";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].PatchGroupNameForQa = "QA";

            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlMain = "alpha-vendor.example";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlPt360Download = "http://download.alpha-vendor.example/download/IxnoTra_pt360_Tool_Suite_setup.exe";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlFullDownload = "http://download.alpha-vendor.example/download/";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlSupportForums = "http://www.alpha-vendor.example/network/forums.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlTrafficAnalysisSupport = "http://www.alpha-vendor.example/network/Instructional-Video/Training-Video/Netflow-Setup-Guide.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlJflowSetup = "http://www.alpha-vendor.example/network/Knowledge-Base/IxnoTra-Perspective/Enable-J-flow-on-your-device.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlPtFlowSetup = "https://www.alpha-vendor.example/network/Knowledge-Base/IxnoTra-Perspective/ptFlow-configuration-and-deployment.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlTechSupport = "http://www.alpha-vendor.example/support/";
            // This is a mailto link rather than a web URL, so whatever opens UrlBuyUrl has to
            // accept both kinds.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].UrlBuyUrl = "mailto:sales@alpha-vendor.example";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].MspExists = true;

            // The directory and registry product names match IxnoTraPerspective's, but
            // ProductNameForVersionInfo does not. Version info therefore separates the two
            // editions where folder and registry names do not.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ProductNameForDirectories = "Perspective";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ProductNameForRegistry = "Perspective";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ProductNameForVersionInfo = "IxnoTra MSP";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].DefaultDbPath = "PerspectiveDB";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].CopyrightText = "2006-" + DateTime.Now.Year + " Zentrix Systems, All Rights Reserved.";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].SupportEmail = "support@alpha-vendor.example";

            // Both images use the _msp variants, while IxnoTraPerspective uses the plain ones.
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].LogoImageUrl = "~/branding/logo_msp.png";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].BackgroundImageUrl = "~/branding/background_msp.png";

            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].SetupExeFullProductName = "IxnoTra MSP";
            ProductInfoDict[ProductCodeType.QuestIxnoTraMsp].ExpertAssistVersion = "8.2.1.38";

            // Its service names, GUIDs and patch folder are unique among the five entries.
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].Product = ProductCodeType.QuestIxnoTraIT;
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ReleaseConfiguration = "ixnotrait";

            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].CompanyName = "Zentrix";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].LongCompanyName = "Zentrix Systems";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].CompanyNameForInstallDirectories = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ProductName = "IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].FullProductName = "Zentrix IxnoTra IT";
            // The installer names carry a different leading word from FullProductName, and neither
            // includes RegistrationSymbol.
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].FullProductNameForInstaller = "Quest IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].FullProductNameForInstallerWithR = "Quest IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].FullProductNameForShortcuts = "IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].CompanyNameForRegistry = "Quest Software";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].CompanyNameForDirectories = "Quest Software";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ServerServiceName = "IxnoTraItServer";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].AgentServiceName = "IxnoTraItAgent";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ServerGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68879D}";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].StudioGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68879E}";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].AgentGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68879F}";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].PatchUpdateUrlServer = "http://patcher.alpha-vendor.example/";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].PatchUpdateUrlFolder = "ixnotrait-patches";
            // The encoded product has two spaces, each written as %20: ixnotra%20it%20server
            // corresponds to ixnotra it server.
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].PatchUpdateUrlProduct = "ixnotra%20it%20server";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].PatchUpdateUrlProductUrlDecoded = "ixnotra it server";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].PatchGroupNameForQa = "QA";

            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlMain = "alpha-vendor.example";
            // UrlPt360Download and UrlFullDownload are the same two links that SolneLioPerspective
            // uses, not the ones QuestIxnoTraMsp and IxnoTraPerspective use.
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlPt360Download = "http://www.gamma-vendor.example/products/sl360/";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlFullDownload = "http://www.gamma-vendor.example/products/ixnotrait/";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlSupportForums = "http://www.alpha-vendor.example/network/forums.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlTrafficAnalysisSupport = "http://www.alpha-vendor.example/network/Instructional-Video/Training-Video/Netflow-Setup-Guide.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlJflowSetup = "http://www.alpha-vendor.example/network/Knowledge-Base/IxnoTra-Perspective/Enable-J-flow-on-your-device.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlPtFlowSetup = "https://www.alpha-vendor.example/network/Knowledge-Base/IxnoTra-Perspective/ptFlow-configuration-and-deployment.aspx";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlTechSupport = "http://www.alpha-vendor.example/support/";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].UrlBuyUrl = null;
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].MspExists = false;

            // The directory, registry and version-info names all hold the same text, and that text
            // contains a space, so paths and registry keys built from it include the space.
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ProductNameForDirectories = "IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ProductNameForRegistry = "IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ProductNameForVersionInfo = "IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].DefaultDbPath = "IxnoTraITDB";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].CopyrightText = "2006-" + DateTime.Now.Year + " Zentrix Systems, All Rights Reserved.";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].SupportEmail = "support@alpha-vendor.example";

            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].LogoImageUrl = "~/branding/logo_it.png";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].BackgroundImageUrl = "~/branding/background_msp.png";

            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].SetupExeFullProductName = "IxnoTra IT";
            ProductInfoDict[ProductCodeType.QuestIxnoTraIT].ExpertAssistVersion = "8.2.1.38";

            ProductInfoDict[ProductCodeType.IxnoTraPerspective].Product = ProductCodeType.IxnoTraPerspective;
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ReleaseConfiguration = "ixnotra";

            // CompanyName and LongCompanyName begin with different words here, unlike
            // QuestIxnoTraMsp, where they begin with the same word.
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].CompanyName = "IxnoTra";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].LongCompanyName = "Zentrix Systems";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].CompanyNameForInstallDirectories = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ProductName = "Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].FullProductName = "Zentrix IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].FullProductNameForInstaller = "IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].FullProductNameForInstallerWithR = "IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].FullProductNameForShortcuts = "IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].CompanyNameForRegistry = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].CompanyNameForDirectories = "IxnoTra Networks";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ServerServiceName = "IxnoTraPerspectiveServer";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].AgentServiceName = "IxnoTraPerspectiveAgent";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ServerGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876D}";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].StudioGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876E}";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].AgentGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68876F}";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].PatchUpdateUrlServer = "http://patcher.alpha-vendor.example/";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].PatchUpdateUrlFolder = "patches";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].PatchUpdateUrlProduct = "perspective%20server";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].PatchUpdateUrlProductUrlDecoded = "perspective server";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].PatchGroupNameForQa = "QA";

            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlMain = "alpha-vendor.example";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlPt360Download = "http://download.alpha-vendor.example/download/IxnoTra_pt360_Tool_Suite_setup.exe";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlFullDownload = "http://download.alpha-vendor.example/download/";
            // These help links point at forum threads chosen by the query parameters f and t.
            // QuestIxnoTraMsp and QuestIxnoTraIT use article pages for the same fields.
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlSupportForums = "http://community.alpha-vendor.example/viewforum.php?f=10";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlTrafficAnalysisSupport = "http://community.alpha-vendor.example/viewtopic.php?f=27&t=160";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlJflowSetup = "http://community.alpha-vendor.example/viewtopic.php?f=27&t=134";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlPtFlowSetup = "http://community.alpha-vendor.example/viewtopic.php?f=16&t=189";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlTechSupport = "http://www.alpha-vendor.example/support/";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].UrlBuyUrl = "mailto:sales@alpha-vendor.example";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].MspExists = true;

            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ProductNameForDirectories = "Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ProductNameForRegistry = "Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ProductNameForVersionInfo = "Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].DefaultDbPath = "PerspectiveDB";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].CopyrightText = "2006-" + DateTime.Now.Year + " Zentrix Systems, All Rights Reserved.";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].SupportEmail = "support@alpha-vendor.example";

            // Uses the plain logo and background, the same paths as QuestNetworkManagementSystem
            // and SolneLioPerspective.
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].LogoImageUrl = "~/branding/logo.png";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].BackgroundImageUrl = "~/branding/background.png";

            ProductInfoDict[ProductCodeType.IxnoTraPerspective].SetupExeFullProductName = "IxnoTra Perspective";
            ProductInfoDict[ProductCodeType.IxnoTraPerspective].ExpertAssistVersion = "8.2.1.38";

            // This entry shares its patch product with QuestIxnoTraMsp and IxnoTraPerspective, but
            // has its own folder, GUIDs and service names.
            ProductInfoDict[ProductCodeType.SolneLioPerspective].Product = ProductCodeType.SolneLioPerspective;
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ReleaseConfiguration = "solnelio";

            ProductInfoDict[ProductCodeType.SolneLioPerspective].CompanyName = "SolneLio";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].LongCompanyName = "SolneLio Corporation";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ProductName = "Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].FullProductName = "SolneLio Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].FullProductNameForInstaller = "SolneLio Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].FullProductNameForInstallerWithR = "SolneLio Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].FullProductNameForShortcuts = "SolneLio Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].CompanyNameForRegistry = "SolneLio Corporation";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].CompanyNameForDirectories = "SolneLio Corporation";
            // Each line in a block writes a separate field, so the position of this assignment
            // within the block has no effect.
            ProductInfoDict[ProductCodeType.SolneLioPerspective].CompanyNameForInstallDirectories = "SolneLio Corporation";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ServerServiceName = "SolneLioPerspectiveServer";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].AgentServiceName = "SolneLioPerspectiveAgent";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ServerGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68877D}";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].StudioGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68877E}";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].AgentGuid = "{A0D1A2F2-D43A-4C44-95A9-D108AE68877F}";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].PatchUpdateUrlServer = "http://patcher.alpha-vendor.example/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].PatchUpdateUrlFolder = "solnelio-patches";
            // Uses the same encoded and plain product pair as QuestIxnoTraMsp and
            // IxnoTraPerspective; only the folder separates this entry's patches from theirs.
            ProductInfoDict[ProductCodeType.SolneLioPerspective].PatchUpdateUrlProduct = "perspective%20server";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].PatchUpdateUrlProductUrlDecoded = "perspective server";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].PatchGroupNameForQa = "QA";

            // UrlMain and every help-related Url field use this entry's own host. The five help
            // links are identical, so help is not split by topic for this edition.
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlMain = "gamma-vendor.example";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlPt360Download = "http://www.gamma-vendor.example/products/sl360/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlFullDownload = "http://www.gamma-vendor.example/products/ixnotrait/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlSupportForums = "http://www.gamma-vendor.example/support/overview/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlTrafficAnalysisSupport = "http://www.gamma-vendor.example/support/overview/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlJflowSetup = "http://www.gamma-vendor.example/support/overview/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlPtFlowSetup = "http://www.gamma-vendor.example/support/overview/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlTechSupport = "http://www.gamma-vendor.example/support/overview/";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].UrlBuyUrl = null;
            ProductInfoDict[ProductCodeType.SolneLioPerspective].MspExists = false;

            ProductInfoDict[ProductCodeType.SolneLioPerspective].ProductNameForDirectories = "Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ProductNameForRegistry = "Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ProductNameForVersionInfo = "Perspective";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].DefaultDbPath = "PerspectiveDB";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].CopyrightText = "2006-" + DateTime.Now.Year + " SolneLio Corporation, All Rights Reserved.";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].SupportEmail = "ixnotrasupport@gamma-vendor.example";

            ProductInfoDict[ProductCodeType.SolneLioPerspective].LogoImageUrl = "~/branding/logo.png";
            ProductInfoDict[ProductCodeType.SolneLioPerspective].BackgroundImageUrl = "~/branding/background.png";

            ProductInfoDict[ProductCodeType.SolneLioPerspective].SetupExeFullProductName = "SolneLio Perspective";
            // ExpertAssistVersion is the last field written for each entry. A new edition needs
            // its own create line in the first phase and a full block of assignments like this
            // one, or its fields stay null.
            ProductInfoDict[ProductCodeType.SolneLioPerspective].ExpertAssistVersion = "8.2.1.38";
        }
    }
}
