/*
 * Loads one brand's product names, executable and service names, images, tray icons, web addresses
 * and working file names into static properties, and hands them to every reader in the process.
 * The static constructor reads RGB_CMD_APP_Context.PBsetting once and picks one of six switch
 * branches. It then copies 58 values from that branch's BrandResources set, some through the
 * property setters and some straight into the backing fields. Callers need no setup call, because
 * the first touch of any member runs the constructor before that access completes. The public
 * setters let any code replace a value later, and every later reader in the process sees the
 * replacement.
 */
using System.Drawing;

namespace Fenriro.Common
{
    /// <summary>
    /// Static holder for the branding values of the one brand this build uses. Every value is
    /// filled once by the static constructor below, and the rest of the program reads it from here.
    /// </summary>
    public static class ProductBrandManager
    {

        /// <summary>
        /// Nested enum with two members, numbered by the C# default. Evaluation is 0 and Licensed
        /// is 1, so default(VersionTypes) and any unassigned field of this type read as Evaluation.
        /// Using this nested type does not by itself run ProductBrandManager's static constructor,
        /// because the enum is a separate type with no initializer of its own.
        /// </summary>
        public enum VersionTypes
        {
            /// <summary>
            /// Value 0. A cast such as (VersionTypes)0 gives this member, and so does any field of
            /// this type that was never assigned.
            /// </summary>
            Evaluation,
            /// <summary>
            /// Value 1, fixed only by its position after Evaluation. Adding a member between the
            /// two would make Licensed 2, which changes any stored or cast numeric form while the
            /// names stay the same. Any other integer can still be cast to this type, but it then
            /// matches neither member.
            /// </summary>
            Licensed
        }

        #region Properties (Resources)
        /// <summary>
        /// Every string field starts as "" and every image or icon field as null. A brand case that
        /// leaves a property unassigned exposes these defaults instead of a brand value.
        /// </summary>
        static string brandCode = "";            
        /// <summary>
        /// Used together with ProductCode and ProductPublicKey. All three are copied from the
        /// selected brand set as one group, so they always come from the same brand.
        /// </summary>
        public static string BrandCode
        {
            // Reading BrandCode, like reading any member of this class, first runs the static
            // constructor if it has not run yet. The value returned is therefore the one copied in
            // the switch, and the empty initializer shows only if the brand set itself holds an
            // empty string.
            get { return ProductBrandManager.brandCode; }
            // The setter also triggers the static constructor first, so an assignment from other
            // code always lands after the brand values are loaded. It then replaces the loaded
            // value for the rest of the process. Example: if setting BrandCode to "X" is the very
            // first access, the switch runs and stores the brand's code, and then "X" overwrites
            // it.
            set { ProductBrandManager.brandCode = value; }
        }

        /// <summary>
        /// Starts as "" from the field initializer, which C# runs before the static constructor
        /// body. Every branch then overwrites it, so if the brand set's ProductCode is null,
        /// readers get null here rather than the empty default.
        /// </summary>
        static string productCode = "";
        public static string ProductCode
        {
            // Returns the stored reference with no null check or fallback, so a null copied from
            // the brand set passes straight through to the caller.
            get { return ProductBrandManager.productCode; }
            set { ProductBrandManager.productCode = value; }
        }

        /// <summary>
        /// Copied as-is from the brand resource set. Nothing in this class reads or checks it.
        /// </summary>
        static string productPublicKey = "";
        /// <summary>
        /// Plain pass-through to productPublicKey. The text comes back exactly as the brand set
        /// supplied it, with no parsing, trimming or format check in this class.
        /// </summary>
        public static string ProductPublicKey
        {
            get { return ProductBrandManager.productPublicKey; }
            // Any code may replace the key after start-up. The replacement holds for every later
            // reader in the process, since nothing reloads the value from the brand set.
            set { ProductBrandManager.productPublicKey = value; }
        }

        /// <summary>
        /// The executable and service names below are taken only from the selected brand set. Code
        /// that locates or controls processes and services by name depends on this being the same
        /// brand as the one that was installed.
        /// </summary>
        static string managerExecutableName = "";
        /// <summary>
        /// Returns the brand's manager executable name as stored. Nothing here adds a folder, an
        /// extension or a change of letter case, so the reader gets the brand set's text unchanged.
        /// </summary>
        public static string ManagerExecutableName
        {
            get { return ProductBrandManager.managerExecutableName; }
            set { ProductBrandManager.managerExecutableName = value; }
        }

        static string engineExecutableName = "";
        /// <summary>
        /// Copied from the brand set in each branch and kept apart from the manager and service
        /// names. None of these names is derived from another, so each brand set supplies all of
        /// them.
        /// </summary>
        public static string EngineExecutableName
        {
            get { return ProductBrandManager.engineExecutableName; }
            set { ProductBrandManager.engineExecutableName = value; }
        }

        static string serviceExecutableName = "";
        /// <summary>
        /// Holds the service's executable name. The service name itself is stored separately in
        /// ServiceName below.
        /// </summary>
        public static string ServiceExecutableName
        {
            get { return ProductBrandManager.serviceExecutableName; }
            set { ProductBrandManager.serviceExecutableName = value; }
        }

        static string serviceName = "";
        /// <summary>
        /// Kept separate from ServiceExecutableName. The two come from different brand members, and
        /// nothing here checks that they agree, so they can differ freely.
        /// </summary>
        public static string ServiceName
        {
            get { return ProductBrandManager.serviceName; }
            set { ProductBrandManager.serviceName = value; }
        }
        
        static string serviceMonitorExecutableName = "";
        /// <summary>
        /// The service-monitor pair mirrors the service pair above: one executable name and one
        /// plain name, each copied on its own from the brand set.
        /// </summary>
        public static string ServiceMonitorExecutableName
        {
            get { return ProductBrandManager.serviceMonitorExecutableName; }
            set { ProductBrandManager.serviceMonitorExecutableName = value; }
        }
        
        static string serviceMonitorName = "";
        public static string ServiceMonitorName
        {
            get { return ProductBrandManager.serviceMonitorName; }
            set { ProductBrandManager.serviceMonitorName = value; }
        }

        static string productName = "";
        /// <summary>
        /// Full product name. ShortProductName below is stored separately and is neither cut from
        /// nor derived from this value, so each brand set provides both.
        /// </summary>
        public static string ProductName
        {
            get { return ProductBrandManager.productName; }
            set { ProductBrandManager.productName = value; }
        }

        static string shortProductName = "";
        public static string ShortProductName
        {
            get { return ProductBrandManager.shortProductName; }
            set { ProductBrandManager.shortProductName = value; }
        }

        static string companyName = "";
        /// <summary>
        /// Independent of CompanyWebpage and SupportEmail further down. Each comes from its own
        /// brand member, so changing one through its setter leaves the others untouched.
        /// </summary>
        public static string CompanyName
        {
            get { return ProductBrandManager.companyName; }
            set { ProductBrandManager.companyName = value; }
        }

        static string browserName = "";
        /// <summary>
        /// BrowserName and BrowserLabel are two brand members copied separately. Three of the six
        /// branches assign BrowserLabel later than the others do, but every branch assigns both.
        /// </summary>
        public static string BrowserName
        {
            get { return ProductBrandManager.browserName; }
            set { ProductBrandManager.browserName = value; }
        }

        static string browserLabel = "";
        public static string BrowserLabel
        {
            get { return ProductBrandManager.browserLabel; }
            set { ProductBrandManager.browserLabel = value; }
        }


        static string reverseDeltaName = "";
        /// <summary>
        /// Copied as text from the brand set and returned unchanged. This class does not check the
        /// value or use it anywhere.
        /// </summary>
        public static string ReverseDeltaName
        {
            get { return ProductBrandManager.reverseDeltaName; }
            set { ProductBrandManager.reverseDeltaName = value; }
        }




        /// <summary>
        /// Assigned from the brand sets' UIColourScheme member, which uses the British spelling,
        /// while this property uses the American one.
        /// </summary>
        static string uiColorScheme = "";
        /// <summary>
        /// Held as a plain string rather than an enum or colour value, so any text the brand set
        /// holds is accepted without a check here.
        /// </summary>
        public static string UiColorScheme
        {
            get { return ProductBrandManager.uiColorScheme; }
            set { ProductBrandManager.uiColorScheme = value; }
        }


        /// <summary>
        /// The image and icon properties hold whatever object the brand set returns, and all
        /// callers share the same reference through this property.
        /// </summary>
        static Image productLogo_DarkBackground = null;
        /// <summary>
        /// Every reader gets the one Image object stored at start-up. Disposing it through one
        /// reader leaves every other reader holding a disposed image, because the property never
        /// loads a fresh copy.
        /// </summary>
        public static Image ProductLogo_DarkBackground
        {
            get { return ProductBrandManager.productLogo_DarkBackground; }
            set { ProductBrandManager.productLogo_DarkBackground = value; }
        }

        static Image productLogo_LightBackground = null;
        /// <summary>
        /// Light-background counterpart of the logo above, stored and shared the same way. The two
        /// logos are separate objects copied from separate brand members.
        /// </summary>
        public static Image ProductLogo_LightBackground
        {
            get { return ProductBrandManager.productLogo_LightBackground; }
            set { ProductBrandManager.productLogo_LightBackground = value; }
        }

        static Icon productIcon = null;
        /// <summary>
        /// Typed Icon rather than Image. In each branch, the brand member assigned to it must
        /// therefore be an Icon, or convert to one implicitly, for the assignment to compile.
        /// </summary>
        public static Icon ProductIcon
        {
            get { return ProductBrandManager.productIcon; }
            set { ProductBrandManager.productIcon = value; }
        }

        static Image animatedProductIcon = null;
        /// <summary>
        /// Typed Image, unlike ProductIcon, so it cannot be passed where an Icon is required unless
        /// the caller converts it.
        /// </summary>
        public static Image AnimatedProductIcon
        {
            get { return ProductBrandManager.animatedProductIcon; }
            set { ProductBrandManager.animatedProductIcon = value; }
        }

        static Image setupWizard_FinalScreen = null;
        /// <summary>
        /// First of four setup screen images. They are separate fields rather than an array, so
        /// adding a fifth screen means a new field, a new property and a new assignment in each of
        /// the six branches.
        /// </summary>
        public static Image SetupWizard_FinalScreen
        {
            get { return ProductBrandManager.setupWizard_FinalScreen; }
            set { ProductBrandManager.setupWizard_FinalScreen = value; }
        }

        static Image setupWizard_FinalScreen_2 = null;
        /// <summary>
        /// Second setup screen. Every branch sets it beside the first, from the brand member with
        /// the same _2 suffix, and the _3 and _4 screens follow the same pattern.
        /// </summary>
        public static Image SetupWizard_FinalScreen_2
        {
            get { return ProductBrandManager.setupWizard_FinalScreen_2; }
            set { ProductBrandManager.setupWizard_FinalScreen_2 = value; }
        }

        static Image setupWizard_FinalScreen_3 = null;
        public static Image SetupWizard_FinalScreen_3
        {
            get { return ProductBrandManager.setupWizard_FinalScreen_3; }
            set { ProductBrandManager.setupWizard_FinalScreen_3 = value; }
        }

        static Image setupWizard_FinalScreen_4 = null;
        public static Image SetupWizard_FinalScreen_4
        {
            get { return ProductBrandManager.setupWizard_FinalScreen_4; }
            set { ProductBrandManager.setupWizard_FinalScreen_4 = value; }
        }

        static Image restoreWizard_FinalScreen = null;
        /// <summary>
        /// Restore-wizard image, copied next to the setup screens in every branch and shared by
        /// reference like the other images.
        /// </summary>
        public static Image RestoreWizard_FinalScreen
        {
            get { return ProductBrandManager.restoreWizard_FinalScreen; }
            set { ProductBrandManager.restoreWizard_FinalScreen = value; }
        }

        static Image installer_ExitScreen = null;
        /// <summary>
        /// Installer exit image. In the default branch it is written to the field directly, like
        /// the setup screens, rather than through this property.
        /// </summary>
        public static Image Installer_ExitScreen
        {
            get { return ProductBrandManager.installer_ExitScreen; }
            set { ProductBrandManager.installer_ExitScreen = value; }
        }

        static Image selectedBubble = null;
        /// <summary>
        /// Selection bubble image, stored once and shared by every reader for the life of the
        /// process.
        /// </summary>
        public static Image SelectedBubble
        {
            get { return ProductBrandManager.selectedBubble; }
            set { ProductBrandManager.selectedBubble = value; }
        }

        static Image banner = null;
        /// <summary>
        /// Banner image. Every branch assigns it in the same group as SelectedBubble and
        /// UiColorScheme.
        /// </summary>
        public static Image Banner
        {
            get { return ProductBrandManager.banner; }
            set { ProductBrandManager.banner = value; }
        }
        #endregion

        #region Properties (drive)
        static string supportEmail = "";
        /// <summary>
        /// Support address held as text and copied unchanged. No format check on the address is
        /// made here.
        /// </summary>
        public static string SupportEmail
        {
            get { return ProductBrandManager.supportEmail; }
            set { ProductBrandManager.supportEmail = value; }
        }

        static string allowedDomainsPrefix = "";
        /// <summary>
        /// Stored exactly as the brand set gives it. This class does not split, trim or match it
        /// against anything, so any splitting or matching is left to whoever reads it.
        /// </summary>
        public static string AllowedDomainsPrefix
        {
            get { return ProductBrandManager.allowedDomainsPrefix; }
            set { ProductBrandManager.allowedDomainsPrefix = value; }
        }

        static string companyWebpage = "";
        /// <summary>
        /// Web address held as a plain string. Nothing here checks that it is well formed or adds
        /// anything to it.
        /// </summary>
        public static string CompanyWebpage
        {
            get { return ProductBrandManager.companyWebpage; }
            set { ProductBrandManager.companyWebpage = value; }
        }

        static string supportWebpage = "";
        public static string SupportWebpage
        {
            get { return ProductBrandManager.supportWebpage; }
            set { ProductBrandManager.supportWebpage = value; }
        }

        static string onlineHelpWebpage = "";
        /// <summary>
        /// Online help address, one of eight web-page strings. Every branch copies each of them
        /// from its own brand member.
        /// </summary>
        public static string OnlineHelpWebpage
        {
            get { return ProductBrandManager.onlineHelpWebpage; }
            set { ProductBrandManager.onlineHelpWebpage = value; }
        }

        /// <summary>
        /// This field backs BuyNowWebpage, which is declared two properties down, not
        /// BuyNowWebpageWithDaysLeft, which directly follows it. Each property reads and writes the
        /// field whose name matches its own.
        /// </summary>
        static string buyNowWebpage = "";
        public static string BuyNowWebpageWithDaysLeft
        {
            get { return ProductBrandManager.buyNowWebpageWithDaysLeft; }
            set { ProductBrandManager.buyNowWebpageWithDaysLeft = value; }
        }
        /// <summary>
        /// Backs BuyNowWebpageWithDaysLeft, declared just above.
        /// </summary>
        static string buyNowWebpageWithDaysLeft = "";
        public static string BuyNowWebpage
        {
            get { return ProductBrandManager.buyNowWebpage; }
            set { ProductBrandManager.buyNowWebpage = value; }
        }

        static string autoGetStartedWebpage = "";
        /// <summary>
        /// AutoGetStartedWebpage and GetStartedWebpage hold two separate brand values. Neither is
        /// built from the other, and each branch assigns them one after the other.
        /// </summary>
        public static string AutoGetStartedWebpage
        {
            get { return ProductBrandManager.autoGetStartedWebpage; }
            set { ProductBrandManager.autoGetStartedWebpage = value; }
        }

        static string getStartedWebpage = "";
        public static string GetStartedWebpage
        {
            get { return ProductBrandManager.getStartedWebpage; }
            set { ProductBrandManager.getStartedWebpage = value; }
        }

        static string uninstallWebpage = "";
        /// <summary>
        /// Uninstall page address, the last of the eight web-page strings assigned in each branch.
        /// </summary>
        public static string UninstallWebpage
        {
            get { return ProductBrandManager.uninstallWebpage; }
            set { ProductBrandManager.uninstallWebpage = value; }
        }




        /// <summary>
        /// DriveImage and DriveName are set as a pair in every case. DriveName is read from the
        /// brand set's DeviceName member, not from a member called DriveName.
        /// </summary>
        static Image driveImage = null;
        public static Image DriveImage
        {
            get { return ProductBrandManager.driveImage; }
            set { ProductBrandManager.driveImage = value; }
        }

        static string driveName = "";
        public static string DriveName
        {
            get { return ProductBrandManager.driveName; }
            set { ProductBrandManager.driveName = value; }
        }






        /// <summary>
        /// The tray icons form a rotation set in 45-degree steps: 0, 45, 90, 135, 180, 225, 270 and
        /// 315. That is 360 / 45 = 8 frames, alongside the separate Idle and Error icons.
        /// </summary>
        static Icon notifyIcon0deg = null;
        public static Icon NotifyIcon0deg
        {
            get { return ProductBrandManager.notifyIcon0deg; }
            set { ProductBrandManager.notifyIcon0deg = value; }
        }

        static Icon notifyIcon135deg = null;
        public static Icon NotifyIcon135deg
        {
            get { return ProductBrandManager.notifyIcon135deg; }
            set { ProductBrandManager.notifyIcon135deg = value; }
        }

        static Icon notifyIconError = null;
        /// <summary>
        /// Not one of the rotation frames, even though it is declared among them. Together with
        /// Idle and the eight angles, it makes ten tray icons copied in each branch.
        /// </summary>
        public static Icon NotifyIconError
        {
            get { return ProductBrandManager.notifyIconError; }
            set { ProductBrandManager.notifyIconError = value; }
        }

        static Icon notifyIconIdle = null;
        public static Icon NotifyIconIdle
        {
            get { return ProductBrandManager.notifyIconIdle; }
            set { ProductBrandManager.notifyIconIdle = value; }
        }

        static Icon notifyIcon180deg = null;
        /// <summary>
        /// 180 / 45 = 4, so this is the fifth frame counting from 0, halfway through the rotation.
        /// </summary>
        public static Icon NotifyIcon180deg
        {
            get { return ProductBrandManager.notifyIcon180deg; }
            set { ProductBrandManager.notifyIcon180deg = value; }
        }

        static Icon notifyIcon225deg = null;
        public static Icon NotifyIcon225deg
        {
            get { return ProductBrandManager.notifyIcon225deg; }
            set { ProductBrandManager.notifyIcon225deg = value; }
        }

        static Icon notifyIcon270deg = null;
        public static Icon NotifyIcon270deg
        {
            get { return ProductBrandManager.notifyIcon270deg; }
            set { ProductBrandManager.notifyIcon270deg = value; }
        }

        static Icon notifyIcon315deg = null;
        /// <summary>
        /// Last frame of the rotation: 315 / 45 = 7. One more 45-degree step gives 360, which is
        /// the same as the 0-degree frame.
        /// </summary>
        public static Icon NotifyIcon315deg
        {
            get { return ProductBrandManager.notifyIcon315deg; }
            set { ProductBrandManager.notifyIcon315deg = value; }
        }

        static Icon notifyIcon45deg = null;
        /// <summary>
        /// Second frame of the rotation (45 / 45 = 1), although it is declared near the end.
        /// </summary>
        public static Icon NotifyIcon45deg
        {
            get { return ProductBrandManager.notifyIcon45deg; }
            set { ProductBrandManager.notifyIcon45deg = value; }
        }

        static Icon notifyIcon90deg = null;
        public static Icon NotifyIcon90deg
        {
            get { return ProductBrandManager.notifyIcon90deg; }
            set { ProductBrandManager.notifyIcon90deg = value; }
        }
        #endregion



        #region Properties (from array) --- _FENRIRO_DIR, _ROOT_DEST, _XML_LOG, _ERROR_LOG, _XML_MASTER, _FENRIRO_SUBDIR, _XML_STATUS
        /// <summary>
        /// Working folder and file-name values. Each brand supplies its own, so different brands
        /// keep separate working data.
        /// </summary>
        static string _FENRIRO_DIR = "";
        public static string FENRIRO_DIR
        {
            get { return ProductBrandManager._FENRIRO_DIR; }
            set { ProductBrandManager._FENRIRO_DIR = value; }
        }

        static string _ROOT_DEST = "";
        public static string ROOT_DEST
        {
            get { return ProductBrandManager._ROOT_DEST; }
            set { ProductBrandManager._ROOT_DEST = value; }
        }

        static string _XML_LOG = "";
        /// <summary>
        /// XML_LOG, ERROR_LOG, XML_MASTER and XML_STATUS hold text exactly as the brand set gives
        /// it. This class never opens, creates or checks any of them.
        /// </summary>
        public static string XML_LOG
        {
            get { return ProductBrandManager._XML_LOG; }
            set { ProductBrandManager._XML_LOG = value; }
        }

        static string _ERROR_LOG = "";
        public static string ERROR_LOG
        {
            get { return ProductBrandManager._ERROR_LOG; }
            set { ProductBrandManager._ERROR_LOG = value; }
        }

        static string _XML_MASTER = "";
        public static string XML_MASTER
        {
            get { return ProductBrandManager._XML_MASTER; }
            set { ProductBrandManager._XML_MASTER = value; }
        }

        static string _FENRIRO_SUBDIR = "";
        /// <summary>
        /// Subdirectory value, independent of the directory value above. Nothing here combines the
        /// two.
        /// </summary>
        public static string FENRIRO_SUBDIR
        {
            get { return ProductBrandManager._FENRIRO_SUBDIR; }
            set { ProductBrandManager._FENRIRO_SUBDIR = value; }
        }

        static string _XML_STATUS = "";
        public static string XML_STATUS
        {
            get { return ProductBrandManager._XML_STATUS; }
            set { ProductBrandManager._XML_STATUS = value; }
        }

        /// <summary>
        /// SERVICE_DIR is filled in the same way as the other path values, and every case assigns
        /// it.
        /// </summary>
        static string _SERVICE_DIR = "";
        public static string SERVICE_DIR
        {
            get { return ProductBrandManager._SERVICE_DIR; }
            set { ProductBrandManager._SERVICE_DIR = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Runs once, the first time any member of this class is touched. The brand is fixed from
        /// RGB_CMD_APP_Context.PBsetting as it reads at that moment. Changing that setting
        /// afterwards has no effect on the values already loaded.
        /// </summary>
        static ProductBrandManager()
        {
            #region Set the Resource Values
            // The switch on a string compares ordinally and is case-sensitive. A value that
            // differs from a case label only in letter case, or a null value, falls through to the
            // default brand.
            switch (RGB_CMD_APP_Context.PBsetting)
            {
                // Each case reads every value from one brand resource class. To add a brand, copy
                // a whole case block and assign every property, because no value is inherited from
                // the default.
                case "BrandResources_TORVINIX_Lormerel":
                    {
                        // The first branch starts with the three identity codes. If any brand
                        // member read in the switch throws, the static constructor fails. That
                        // first access, and every later access to any member of this class in the
                        // process, then throws TypeInitializationException, even for values copied
                        // before the failure.
                        ProductBrandManager.BrandCode = BrandResources.BrandResources_TORVINIX_Lormerel.BrandCode;
                        ProductBrandManager.ProductCode = BrandResources.BrandResources_TORVINIX_Lormerel.ProductCode;
                        ProductBrandManager.ProductPublicKey = BrandResources.BrandResources_TORVINIX_Lormerel.ProductPublicKey;

                        // The six executable and service names are copied as one block from the
                        // same brand set, so they always belong to one brand.
                        ProductBrandManager.ManagerExecutableName = BrandResources.BrandResources_TORVINIX_Lormerel.ManagerExecutableName;
                        ProductBrandManager.EngineExecutableName = BrandResources.BrandResources_TORVINIX_Lormerel.EngineExecutableName;
                        ProductBrandManager.ServiceExecutableName = BrandResources.BrandResources_TORVINIX_Lormerel.ServiceExecutableName;
                        ProductBrandManager.ServiceName = BrandResources.BrandResources_TORVINIX_Lormerel.ServiceName;
                        ProductBrandManager.ServiceMonitorExecutableName = BrandResources.BrandResources_TORVINIX_Lormerel.ServiceMonitorExecutableName;
                        ProductBrandManager.ServiceMonitorName = BrandResources.BrandResources_TORVINIX_Lormerel.ServiceMonitorName;

                        // Images and icons are copied as references. This class keeps whatever
                        // object the brand member returns at this moment and never asks for it
                        // again.
                        ProductBrandManager.ProductLogo_DarkBackground = BrandResources.BrandResources_TORVINIX_Lormerel.ProductLogo_DarkBackground;
                        ProductBrandManager.ProductLogo_LightBackground = BrandResources.BrandResources_TORVINIX_Lormerel.ProductLogo_LightBackground;
                        ProductBrandManager.ProductIcon = BrandResources.BrandResources_TORVINIX_Lormerel.ProductIcon;
                        ProductBrandManager.AnimatedProductIcon = BrandResources.BrandResources_TORVINIX_Lormerel.AnimatedProductIcon;
                      

                        // The four setup screens, the restore screen and the installer exit
                        // screen, each read from the brand member of the same name.
                        ProductBrandManager.SetupWizard_FinalScreen = BrandResources.BrandResources_TORVINIX_Lormerel.SetupWizard_FinalScreen;
                        ProductBrandManager.SetupWizard_FinalScreen_2 = BrandResources.BrandResources_TORVINIX_Lormerel.SetupWizard_FinalScreen_2;
                        ProductBrandManager.SetupWizard_FinalScreen_3 = BrandResources.BrandResources_TORVINIX_Lormerel.SetupWizard_FinalScreen_3;
                        ProductBrandManager.SetupWizard_FinalScreen_4 = BrandResources.BrandResources_TORVINIX_Lormerel.SetupWizard_FinalScreen_4;
                        ProductBrandManager.RestoreWizard_FinalScreen = BrandResources.BrandResources_TORVINIX_Lormerel.RestoreWizard_FinalScreen;
                        ProductBrandManager.Installer_ExitScreen = BrandResources.BrandResources_TORVINIX_Lormerel.Installer_ExitScreen;

                        // This branch, like the second, sets BrowserLabel straight after
                        // BrowserName. The other three named branches move it further down.
                        ProductBrandManager.BrowserName = BrandResources.BrandResources_TORVINIX_Lormerel.BrowserName;
                        ProductBrandManager.BrowserLabel = BrandResources.BrandResources_TORVINIX_Lormerel.BrowserLabel;
                        ProductBrandManager.ReverseDeltaName = BrandResources.BrandResources_TORVINIX_Lormerel.ReverseDeltaName;
                        // The source member is UIColourScheme and the target is UiColorScheme,
                        // with different spellings on each side.
                        ProductBrandManager.UiColorScheme = BrandResources.BrandResources_TORVINIX_Lormerel.UIColourScheme;
                        // The bubble and banner images, copied next to UiColorScheme so that the
                        // display values of one brand stay together.
                        ProductBrandManager.SelectedBubble = BrandResources.BrandResources_TORVINIX_Lormerel.SelectedBubble;
                        ProductBrandManager.Banner = BrandResources.BrandResources_TORVINIX_Lormerel.Banner;

                        // The names, support address and domain prefix, each copied without
                        // change.
                        ProductBrandManager.ProductName = BrandResources.BrandResources_TORVINIX_Lormerel.ProductName;
                        ProductBrandManager.ShortProductName = BrandResources.BrandResources_TORVINIX_Lormerel.ShortProductName;
                        ProductBrandManager.CompanyName = BrandResources.BrandResources_TORVINIX_Lormerel.CompanyName;
                        ProductBrandManager.SupportEmail = BrandResources.BrandResources_TORVINIX_Lormerel.SupportEmail;
                        ProductBrandManager.AllowedDomainsPrefix = BrandResources.BrandResources_TORVINIX_Lormerel.AllowedDomainsPrefix;

                        // The eight web-page addresses appear in the same order in every branch:
                        // company, support, online help, buy-now, buy-now with days, auto
                        // get-started, get-started and uninstall.
                        ProductBrandManager.CompanyWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.CompanyWebpage;
                        ProductBrandManager.SupportWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.SupportWebpage;
                        ProductBrandManager.OnlineHelpWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.OnlineHelpWebpage;
                        ProductBrandManager.BuyNowWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.BuyNowWebpage;
                        ProductBrandManager.BuyNowWebpageWithDaysLeft = BrandResources.BrandResources_TORVINIX_Lormerel.BuyNowWebpageWithDaysLeft;
                        ProductBrandManager.AutoGetStartedWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.AutoGetStartedWebpage;
                        ProductBrandManager.GetStartedWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.GetStartedWebpage;
                        ProductBrandManager.UninstallWebpage = BrandResources.BrandResources_TORVINIX_Lormerel.UninstallWebpage;

                        // DriveImage is copied immediately before DriveName, so the pair comes
                        // from one brand set.
                        ProductBrandManager.DriveImage = BrandResources.BrandResources_TORVINIX_Lormerel.DriveImage;
                        // DriveName is taken from DeviceName; the same mapping appears in every
                        // case.
                        ProductBrandManager.DriveName = BrandResources.BrandResources_TORVINIX_Lormerel.DeviceName;
                        
                        // Every branch copies the ten tray icons in the same order as their field
                        // declarations: 0, 135, Error, Idle, 180, 225, 270, 315, 45, 90.
                        ProductBrandManager.NotifyIcon0deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon0deg;
                        ProductBrandManager.NotifyIcon135deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon135deg;
                        ProductBrandManager.NotifyIconError = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIconError;
                        ProductBrandManager.NotifyIconIdle = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIconIdle;
                        ProductBrandManager.NotifyIcon180deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon180deg;
                        ProductBrandManager.NotifyIcon225deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon225deg;
                        ProductBrandManager.NotifyIcon270deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon270deg;
                        ProductBrandManager.NotifyIcon315deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon315deg;
                        ProductBrandManager.NotifyIcon45deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon45deg;
                        ProductBrandManager.NotifyIcon90deg = BrandResources.BrandResources_TORVINIX_Lormerel.NotifyIcon90deg;
                        
                        // The path values are written straight to the backing fields. Since the
                        // setters do nothing else, this has the same effect as assigning the
                        // properties.
                        ProductBrandManager._FENRIRO_DIR = BrandResources.BrandResources_TORVINIX_Lormerel.FENRIRO_DIR;
                        // The remaining path values follow, each written to its field. Counting
                        // these eight and the fifty properties set above, this branch assigns all
                        // 58 values the class holds.
                        ProductBrandManager._ROOT_DEST = BrandResources.BrandResources_TORVINIX_Lormerel.ROOT_DEST;
                        ProductBrandManager._XML_LOG = BrandResources.BrandResources_TORVINIX_Lormerel.XML_LOG;
                        ProductBrandManager._ERROR_LOG = BrandResources.BrandResources_TORVINIX_Lormerel.ERROR_LOG;
                        ProductBrandManager._XML_MASTER = BrandResources.BrandResources_TORVINIX_Lormerel.XML_MASTER;
                        ProductBrandManager._FENRIRO_SUBDIR = BrandResources.BrandResources_TORVINIX_Lormerel.FENRIRO_SUBDIR;
                        ProductBrandManager._XML_STATUS = BrandResources.BrandResources_TORVINIX_Lormerel.XML_STATUS;
                        ProductBrandManager._SERVICE_DIR = BrandResources.BrandResources_TORVINIX_Lormerel.SERVICE_DIR;
                      

                        // C# does not let a non-empty case fall through to the next one. This
                        // break therefore ends the switch after this brand's 58 assignments, and
                        // no other brand set is read.
                        break;
                    }
                // Same assignments as the case above, read from a different brand set. Keep the
                // lists of assigned properties in step across the cases.
                case "BrandResources_TORVINIX_Priveren":
                    {
                        // A line copied from another branch with the brand set name left unchanged
                        // still compiles and silently loads that other brand's value. Every line
                        // in this block must therefore name this branch's own brand set.
                        ProductBrandManager.BrandCode = BrandResources.BrandResources_TORVINIX_Priveren.BrandCode;
                        ProductBrandManager.ProductCode = BrandResources.BrandResources_TORVINIX_Priveren.ProductCode;
                        ProductBrandManager.ProductPublicKey = BrandResources.BrandResources_TORVINIX_Priveren.ProductPublicKey;

                        ProductBrandManager.ManagerExecutableName = BrandResources.BrandResources_TORVINIX_Priveren.ManagerExecutableName;
                        ProductBrandManager.EngineExecutableName = BrandResources.BrandResources_TORVINIX_Priveren.EngineExecutableName;
                        ProductBrandManager.ServiceExecutableName = BrandResources.BrandResources_TORVINIX_Priveren.ServiceExecutableName;
                        ProductBrandManager.ServiceName = BrandResources.BrandResources_TORVINIX_Priveren.ServiceName;
                        ProductBrandManager.ServiceMonitorExecutableName = BrandResources.BrandResources_TORVINIX_Priveren.ServiceMonitorExecutableName;
                        ProductBrandManager.ServiceMonitorName = BrandResources.BrandResources_TORVINIX_Priveren.ServiceMonitorName;

                        ProductBrandManager.ProductLogo_DarkBackground = BrandResources.BrandResources_TORVINIX_Priveren.ProductLogo_DarkBackground;
                        ProductBrandManager.ProductLogo_LightBackground = BrandResources.BrandResources_TORVINIX_Priveren.ProductLogo_LightBackground;
                        ProductBrandManager.ProductIcon = BrandResources.BrandResources_TORVINIX_Priveren.ProductIcon;
                        ProductBrandManager.AnimatedProductIcon = BrandResources.BrandResources_TORVINIX_Priveren.AnimatedProductIcon;


                        ProductBrandManager.SetupWizard_FinalScreen = BrandResources.BrandResources_TORVINIX_Priveren.SetupWizard_FinalScreen;
                        ProductBrandManager.SetupWizard_FinalScreen_2 = BrandResources.BrandResources_TORVINIX_Priveren.SetupWizard_FinalScreen_2;
                        ProductBrandManager.SetupWizard_FinalScreen_3 = BrandResources.BrandResources_TORVINIX_Priveren.SetupWizard_FinalScreen_3;
                        ProductBrandManager.SetupWizard_FinalScreen_4 = BrandResources.BrandResources_TORVINIX_Priveren.SetupWizard_FinalScreen_4;
                        ProductBrandManager.RestoreWizard_FinalScreen = BrandResources.BrandResources_TORVINIX_Priveren.RestoreWizard_FinalScreen;
                        ProductBrandManager.Installer_ExitScreen = BrandResources.BrandResources_TORVINIX_Priveren.Installer_ExitScreen;

                        // The display group here matches the first branch, with BrowserLabel
                        // directly after BrowserName.
                        ProductBrandManager.BrowserName = BrandResources.BrandResources_TORVINIX_Priveren.BrowserName;
                        ProductBrandManager.BrowserLabel = BrandResources.BrandResources_TORVINIX_Priveren.BrowserLabel;
                        ProductBrandManager.ReverseDeltaName = BrandResources.BrandResources_TORVINIX_Priveren.ReverseDeltaName;
                        ProductBrandManager.UiColorScheme = BrandResources.BrandResources_TORVINIX_Priveren.UIColourScheme;
                        ProductBrandManager.SelectedBubble = BrandResources.BrandResources_TORVINIX_Priveren.SelectedBubble;
                        ProductBrandManager.Banner = BrandResources.BrandResources_TORVINIX_Priveren.Banner;

                        ProductBrandManager.ProductName = BrandResources.BrandResources_TORVINIX_Priveren.ProductName;
                        ProductBrandManager.ShortProductName = BrandResources.BrandResources_TORVINIX_Priveren.ShortProductName;
                        ProductBrandManager.CompanyName = BrandResources.BrandResources_TORVINIX_Priveren.CompanyName;
                        ProductBrandManager.SupportEmail = BrandResources.BrandResources_TORVINIX_Priveren.SupportEmail;
                        ProductBrandManager.AllowedDomainsPrefix = BrandResources.BrandResources_TORVINIX_Priveren.AllowedDomainsPrefix;

                        ProductBrandManager.CompanyWebpage = BrandResources.BrandResources_TORVINIX_Priveren.CompanyWebpage;
                        ProductBrandManager.SupportWebpage = BrandResources.BrandResources_TORVINIX_Priveren.SupportWebpage;
                        ProductBrandManager.OnlineHelpWebpage = BrandResources.BrandResources_TORVINIX_Priveren.OnlineHelpWebpage;
                        ProductBrandManager.BuyNowWebpage = BrandResources.BrandResources_TORVINIX_Priveren.BuyNowWebpage;
                        ProductBrandManager.BuyNowWebpageWithDaysLeft = BrandResources.BrandResources_TORVINIX_Priveren.BuyNowWebpageWithDaysLeft;
                        ProductBrandManager.AutoGetStartedWebpage = BrandResources.BrandResources_TORVINIX_Priveren.AutoGetStartedWebpage;
                        ProductBrandManager.GetStartedWebpage = BrandResources.BrandResources_TORVINIX_Priveren.GetStartedWebpage;
                        ProductBrandManager.UninstallWebpage = BrandResources.BrandResources_TORVINIX_Priveren.UninstallWebpage;

                        // As in every branch, the drive pair is copied together from one brand
                        // set.
                        ProductBrandManager.DriveImage = BrandResources.BrandResources_TORVINIX_Priveren.DriveImage;
                        ProductBrandManager.DriveName = BrandResources.BrandResources_TORVINIX_Priveren.DeviceName;

                        ProductBrandManager.NotifyIcon0deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon0deg;
                        ProductBrandManager.NotifyIcon135deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon135deg;
                        ProductBrandManager.NotifyIconError = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIconError;
                        ProductBrandManager.NotifyIconIdle = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIconIdle;
                        ProductBrandManager.NotifyIcon180deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon180deg;
                        ProductBrandManager.NotifyIcon225deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon225deg;
                        ProductBrandManager.NotifyIcon270deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon270deg;
                        ProductBrandManager.NotifyIcon315deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon315deg;
                        ProductBrandManager.NotifyIcon45deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon45deg;
                        ProductBrandManager.NotifyIcon90deg = BrandResources.BrandResources_TORVINIX_Priveren.NotifyIcon90deg;

                        // The same eight path fields as in the first branch, giving this brand its
                        // own working file names and bringing the branch's total to 58
                        // assignments.
                        ProductBrandManager._FENRIRO_DIR = BrandResources.BrandResources_TORVINIX_Priveren.FENRIRO_DIR;
                        ProductBrandManager._ROOT_DEST = BrandResources.BrandResources_TORVINIX_Priveren.ROOT_DEST;
                        ProductBrandManager._XML_LOG = BrandResources.BrandResources_TORVINIX_Priveren.XML_LOG;
                        ProductBrandManager._ERROR_LOG = BrandResources.BrandResources_TORVINIX_Priveren.ERROR_LOG;
                        ProductBrandManager._XML_MASTER = BrandResources.BrandResources_TORVINIX_Priveren.XML_MASTER;
                        ProductBrandManager._FENRIRO_SUBDIR = BrandResources.BrandResources_TORVINIX_Priveren.FENRIRO_SUBDIR;
                        ProductBrandManager._XML_STATUS = BrandResources.BrandResources_TORVINIX_Priveren.XML_STATUS;
                        ProductBrandManager._SERVICE_DIR = BrandResources.BrandResources_TORVINIX_Priveren.SERVICE_DIR;


                        // Leaves the switch. With the values of this brand in place, the
                        // constructor returns and the pending access that triggered it completes.
                        break;
                    } 

                // In this case and the next two, BrowserLabel is assigned just before the notify
                // icons rather than next to BrowserName. The order does not matter, because each
                // assignment is independent.
                case "BrandResources_ALTAROBACKUPFS_Default":
                    {
                        // Chosen only when PBsetting equals this label exactly. The same text in
                        // all lower case matches no label and goes to the default branch.
                        ProductBrandManager.BrandCode = BrandResources.BrandResources_ALTAROBACKUPFS_Default.BrandCode;
                        ProductBrandManager.ProductCode = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ProductCode;
                        ProductBrandManager.ProductPublicKey = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ProductPublicKey;

                        ProductBrandManager.ManagerExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ManagerExecutableName;
                        ProductBrandManager.EngineExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.EngineExecutableName;
                        ProductBrandManager.ServiceExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ServiceExecutableName;
                        ProductBrandManager.ServiceName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ServiceName;
                        ProductBrandManager.ServiceMonitorExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ServiceMonitorExecutableName;
                        ProductBrandManager.ServiceMonitorName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ServiceMonitorName;

                        ProductBrandManager.ProductLogo_DarkBackground = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ProductLogo_DarkBackground;
                        ProductBrandManager.ProductLogo_LightBackground = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ProductLogo_LightBackground;
                        ProductBrandManager.ProductIcon = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ProductIcon;
                        ProductBrandManager.AnimatedProductIcon = BrandResources.BrandResources_ALTAROBACKUPFS_Default.AnimatedProductIcon;


                        ProductBrandManager.SetupWizard_FinalScreen = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SetupWizard_FinalScreen;
                        ProductBrandManager.SetupWizard_FinalScreen_2 = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SetupWizard_FinalScreen_2;
                        ProductBrandManager.SetupWizard_FinalScreen_3 = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SetupWizard_FinalScreen_3;
                        ProductBrandManager.SetupWizard_FinalScreen_4 = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SetupWizard_FinalScreen_4;
                        ProductBrandManager.RestoreWizard_FinalScreen = BrandResources.BrandResources_ALTAROBACKUPFS_Default.RestoreWizard_FinalScreen;
                        ProductBrandManager.Installer_ExitScreen = BrandResources.BrandResources_ALTAROBACKUPFS_Default.Installer_ExitScreen;

                        // Only BrowserName is set in this display group. Its partner BrowserLabel
                        // is assigned further down.
                        ProductBrandManager.BrowserName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.BrowserName;
                        // BrowserLabel is not assigned here. It is set further down, next to
                        // DriveName.
                        ProductBrandManager.ReverseDeltaName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ReverseDeltaName;
                        ProductBrandManager.UiColorScheme = BrandResources.BrandResources_ALTAROBACKUPFS_Default.UIColourScheme;
                        ProductBrandManager.SelectedBubble = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SelectedBubble;
                        ProductBrandManager.Banner = BrandResources.BrandResources_ALTAROBACKUPFS_Default.Banner;

                        ProductBrandManager.ProductName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ProductName;
                        ProductBrandManager.ShortProductName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ShortProductName;
                        ProductBrandManager.CompanyName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.CompanyName;
                        ProductBrandManager.SupportEmail = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SupportEmail;
                        ProductBrandManager.AllowedDomainsPrefix = BrandResources.BrandResources_ALTAROBACKUPFS_Default.AllowedDomainsPrefix;

                        ProductBrandManager.CompanyWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.CompanyWebpage;
                        ProductBrandManager.SupportWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SupportWebpage;
                        ProductBrandManager.OnlineHelpWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.OnlineHelpWebpage;
                        ProductBrandManager.BuyNowWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.BuyNowWebpage;
                        ProductBrandManager.BuyNowWebpageWithDaysLeft = BrandResources.BrandResources_ALTAROBACKUPFS_Default.BuyNowWebpageWithDaysLeft;
                        ProductBrandManager.AutoGetStartedWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.AutoGetStartedWebpage;
                        ProductBrandManager.GetStartedWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.GetStartedWebpage;
                        ProductBrandManager.UninstallWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.UninstallWebpage;

                        // The drive pair, followed directly by the BrowserLabel assignment that
                        // this branch places here.
                        ProductBrandManager.DriveImage = BrandResources.BrandResources_ALTAROBACKUPFS_Default.DriveImage;
                        ProductBrandManager.DriveName = BrandResources.BrandResources_ALTAROBACKUPFS_Default.DeviceName;
                        // The BrowserLabel assignment for this brand sits here, beside DriveName.
                        ProductBrandManager.BrowserLabel = BrandResources.BrandResources_ALTAROBACKUPFS_Default.BrowserLabel;
                        // The ten tray icons, in the same order as in the other branches.
                        ProductBrandManager.NotifyIcon0deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon0deg;
                        ProductBrandManager.NotifyIcon135deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon135deg;
                        ProductBrandManager.NotifyIconError = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIconError;
                        ProductBrandManager.NotifyIconIdle = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIconIdle;
                        ProductBrandManager.NotifyIcon180deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon180deg;
                        ProductBrandManager.NotifyIcon225deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon225deg;
                        ProductBrandManager.NotifyIcon270deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon270deg;
                        ProductBrandManager.NotifyIcon315deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon315deg;
                        ProductBrandManager.NotifyIcon45deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon45deg;
                        ProductBrandManager.NotifyIcon90deg = BrandResources.BrandResources_ALTAROBACKUPFS_Default.NotifyIcon90deg;

                        // The eight path fields for this brand. With these, all 58 values are
                        // assigned in this branch too.
                        ProductBrandManager._FENRIRO_DIR = BrandResources.BrandResources_ALTAROBACKUPFS_Default.FENRIRO_DIR;
                        ProductBrandManager._ROOT_DEST = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ROOT_DEST;
                        ProductBrandManager._XML_LOG = BrandResources.BrandResources_ALTAROBACKUPFS_Default.XML_LOG;
                        ProductBrandManager._ERROR_LOG = BrandResources.BrandResources_ALTAROBACKUPFS_Default.ERROR_LOG;
                        ProductBrandManager._XML_MASTER = BrandResources.BrandResources_ALTAROBACKUPFS_Default.XML_MASTER;
                        ProductBrandManager._FENRIRO_SUBDIR = BrandResources.BrandResources_ALTAROBACKUPFS_Default.FENRIRO_SUBDIR;
                        ProductBrandManager._XML_STATUS = BrandResources.BrandResources_ALTAROBACKUPFS_Default.XML_STATUS;
                        ProductBrandManager._SERVICE_DIR = BrandResources.BrandResources_ALTAROBACKUPFS_Default.SERVICE_DIR;


                        // Ends this branch. Nothing after the switch runs except the end of the
                        // constructor.
                        break;
                    }
                // Mirrors the case above field for field, reading from a different brand set.
                case "BrandResources_ALTAROBACKUPFS_Priveren":
                    {
                        // Identity codes for this brand set. A label that looks similar to another
                        // branch's label still selects only its own exact match.
                        ProductBrandManager.BrandCode = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.BrandCode;
                        ProductBrandManager.ProductCode = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ProductCode;
                        ProductBrandManager.ProductPublicKey = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ProductPublicKey;

                        ProductBrandManager.ManagerExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ManagerExecutableName;
                        ProductBrandManager.EngineExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.EngineExecutableName;
                        ProductBrandManager.ServiceExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ServiceExecutableName;
                        ProductBrandManager.ServiceName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ServiceName;
                        ProductBrandManager.ServiceMonitorExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ServiceMonitorExecutableName;
                        ProductBrandManager.ServiceMonitorName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ServiceMonitorName;

                        ProductBrandManager.ProductLogo_DarkBackground = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ProductLogo_DarkBackground;
                        ProductBrandManager.ProductLogo_LightBackground = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ProductLogo_LightBackground;
                        ProductBrandManager.ProductIcon = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ProductIcon;
                        ProductBrandManager.AnimatedProductIcon = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.AnimatedProductIcon;


                        ProductBrandManager.SetupWizard_FinalScreen = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SetupWizard_FinalScreen;
                        ProductBrandManager.SetupWizard_FinalScreen_2 = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SetupWizard_FinalScreen_2;
                        ProductBrandManager.SetupWizard_FinalScreen_3 = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SetupWizard_FinalScreen_3;
                        ProductBrandManager.SetupWizard_FinalScreen_4 = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SetupWizard_FinalScreen_4;
                        ProductBrandManager.RestoreWizard_FinalScreen = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.RestoreWizard_FinalScreen;
                        ProductBrandManager.Installer_ExitScreen = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.Installer_ExitScreen;

                        // Five display values here, BrowserName, ReverseDeltaName, UiColorScheme,
                        // SelectedBubble and Banner, with BrowserLabel left for later in this
                        // branch.
                        ProductBrandManager.BrowserName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.BrowserName;
                        ProductBrandManager.ReverseDeltaName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ReverseDeltaName;
                        ProductBrandManager.UiColorScheme = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.UIColourScheme;
                        ProductBrandManager.SelectedBubble = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SelectedBubble;
                        ProductBrandManager.Banner = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.Banner;

                        ProductBrandManager.ProductName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ProductName;
                        ProductBrandManager.ShortProductName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ShortProductName;
                        ProductBrandManager.CompanyName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.CompanyName;
                        ProductBrandManager.SupportEmail = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SupportEmail;
                        ProductBrandManager.AllowedDomainsPrefix = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.AllowedDomainsPrefix;

                        ProductBrandManager.CompanyWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.CompanyWebpage;
                        ProductBrandManager.SupportWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SupportWebpage;
                        ProductBrandManager.OnlineHelpWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.OnlineHelpWebpage;
                        ProductBrandManager.BuyNowWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.BuyNowWebpage;
                        ProductBrandManager.BuyNowWebpageWithDaysLeft = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.BuyNowWebpageWithDaysLeft;
                        ProductBrandManager.AutoGetStartedWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.AutoGetStartedWebpage;
                        ProductBrandManager.GetStartedWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.GetStartedWebpage;
                        ProductBrandManager.UninstallWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.UninstallWebpage;

                        // The drive pair for this brand, copied together as in every branch.
                        ProductBrandManager.DriveImage = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.DriveImage;
                        ProductBrandManager.DriveName = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.DeviceName;
                        // BrowserLabel for this brand, set after DriveName as in the case above.
                        ProductBrandManager.BrowserLabel = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.BrowserLabel;
                        ProductBrandManager.NotifyIcon0deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon0deg;
                        ProductBrandManager.NotifyIcon135deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon135deg;
                        ProductBrandManager.NotifyIconError = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIconError;
                        ProductBrandManager.NotifyIconIdle = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIconIdle;
                        ProductBrandManager.NotifyIcon180deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon180deg;
                        ProductBrandManager.NotifyIcon225deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon225deg;
                        ProductBrandManager.NotifyIcon270deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon270deg;
                        ProductBrandManager.NotifyIcon315deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon315deg;
                        ProductBrandManager.NotifyIcon45deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon45deg;
                        ProductBrandManager.NotifyIcon90deg = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.NotifyIcon90deg;

                        // The eight path fields for this brand, completing its 58 assignments.
                        ProductBrandManager._FENRIRO_DIR = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.FENRIRO_DIR;
                        ProductBrandManager._ROOT_DEST = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ROOT_DEST;
                        ProductBrandManager._XML_LOG = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.XML_LOG;
                        ProductBrandManager._ERROR_LOG = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.ERROR_LOG;
                        ProductBrandManager._XML_MASTER = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.XML_MASTER;
                        ProductBrandManager._FENRIRO_SUBDIR = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.FENRIRO_SUBDIR;
                        ProductBrandManager._XML_STATUS = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.XML_STATUS;
                        ProductBrandManager._SERVICE_DIR = BrandResources.BrandResources_ALTAROBACKUPFS_Priveren.SERVICE_DIR;

                        // Ends this branch so that no later case body runs.
                        break;
                    }

                // Mirrors the case above field for field, reading from another brand set.
                case "BrandResources_ALTAROBACKUPFS_BririNix":
                    {
                        // Identity codes for the last named branch. Only an exact match of its
                        // label reaches this block.
                        ProductBrandManager.BrandCode = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.BrandCode;
                        ProductBrandManager.ProductCode = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ProductCode;
                        ProductBrandManager.ProductPublicKey = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ProductPublicKey;

                        ProductBrandManager.ManagerExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ManagerExecutableName;
                        ProductBrandManager.EngineExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.EngineExecutableName;
                        ProductBrandManager.ServiceExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ServiceExecutableName;
                        ProductBrandManager.ServiceName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ServiceName;
                        ProductBrandManager.ServiceMonitorExecutableName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ServiceMonitorExecutableName;
                        ProductBrandManager.ServiceMonitorName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ServiceMonitorName;

                        ProductBrandManager.ProductLogo_DarkBackground = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ProductLogo_DarkBackground;
                        ProductBrandManager.ProductLogo_LightBackground = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ProductLogo_LightBackground;
                        ProductBrandManager.ProductIcon = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ProductIcon;
                        ProductBrandManager.AnimatedProductIcon = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.AnimatedProductIcon;


                        ProductBrandManager.SetupWizard_FinalScreen = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SetupWizard_FinalScreen;
                        ProductBrandManager.SetupWizard_FinalScreen_2 = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SetupWizard_FinalScreen_2;
                        ProductBrandManager.SetupWizard_FinalScreen_3 = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SetupWizard_FinalScreen_3;
                        ProductBrandManager.SetupWizard_FinalScreen_4 = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SetupWizard_FinalScreen_4;
                        ProductBrandManager.RestoreWizard_FinalScreen = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.RestoreWizard_FinalScreen;
                        ProductBrandManager.Installer_ExitScreen = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.Installer_ExitScreen;

                        // Display group without BrowserLabel, the same layout as the two branches
                        // above.
                        ProductBrandManager.BrowserName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.BrowserName;
                        ProductBrandManager.ReverseDeltaName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ReverseDeltaName;
                        ProductBrandManager.UiColorScheme = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.UIColourScheme;
                        ProductBrandManager.SelectedBubble = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SelectedBubble;
                        ProductBrandManager.Banner = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.Banner;

                        ProductBrandManager.ProductName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ProductName;
                        ProductBrandManager.ShortProductName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ShortProductName;
                        ProductBrandManager.CompanyName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.CompanyName;
                        ProductBrandManager.SupportEmail = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SupportEmail;
                        ProductBrandManager.AllowedDomainsPrefix = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.AllowedDomainsPrefix;

                        ProductBrandManager.CompanyWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.CompanyWebpage;
                        ProductBrandManager.SupportWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SupportWebpage;
                        ProductBrandManager.OnlineHelpWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.OnlineHelpWebpage;
                        ProductBrandManager.BuyNowWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.BuyNowWebpage;
                        ProductBrandManager.BuyNowWebpageWithDaysLeft = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.BuyNowWebpageWithDaysLeft;
                        ProductBrandManager.AutoGetStartedWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.AutoGetStartedWebpage;
                        ProductBrandManager.GetStartedWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.GetStartedWebpage;
                        ProductBrandManager.UninstallWebpage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.UninstallWebpage;

                        // The drive pair for this brand, with BrowserLabel following right after.
                        ProductBrandManager.DriveImage = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.DriveImage;
                        ProductBrandManager.DriveName = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.DeviceName;
                        // BrowserLabel for this brand, set after DriveName as in the cases above.
                        ProductBrandManager.BrowserLabel = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.BrowserLabel;
                        ProductBrandManager.NotifyIcon0deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon0deg;
                        ProductBrandManager.NotifyIcon135deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon135deg;
                        ProductBrandManager.NotifyIconError = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIconError;
                        ProductBrandManager.NotifyIconIdle = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIconIdle;
                        ProductBrandManager.NotifyIcon180deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon180deg;
                        ProductBrandManager.NotifyIcon225deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon225deg;
                        ProductBrandManager.NotifyIcon270deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon270deg;
                        ProductBrandManager.NotifyIcon315deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon315deg;
                        ProductBrandManager.NotifyIcon45deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon45deg;
                        ProductBrandManager.NotifyIcon90deg = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.NotifyIcon90deg;

                        // Path fields for this brand. After these, all 58 values have been
                        // assigned in this branch.
                        ProductBrandManager._FENRIRO_DIR = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.FENRIRO_DIR;
                        ProductBrandManager._ROOT_DEST = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ROOT_DEST;
                        ProductBrandManager._XML_LOG = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.XML_LOG;
                        ProductBrandManager._ERROR_LOG = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.ERROR_LOG;
                        ProductBrandManager._XML_MASTER = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.XML_MASTER;
                        ProductBrandManager._FENRIRO_SUBDIR = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.FENRIRO_SUBDIR;
                        ProductBrandManager._XML_STATUS = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.XML_STATUS;
                        ProductBrandManager._SERVICE_DIR = BrandResources.BrandResources_ALTAROBACKUPFS_BririNix.SERVICE_DIR;

                        // Ends the last named branch.
                        break;
                    }

                // Taken for any PBsetting value that matches no case label, including null and an
                // empty string. This makes the standard brand the fallback.
                default:
                    {
                        // The standard brand set is the only one read when PBsetting matches no
                        // label. An unexpected setting therefore still yields fully populated
                        // values rather than the empty and null field defaults.
                        ProductBrandManager.BrandCode = BrandResources.BrandResources_TORVINIX_Default.BrandCode;
                        ProductBrandManager.ProductCode = BrandResources.BrandResources_TORVINIX_Default.ProductCode;
                        ProductBrandManager.ProductPublicKey = BrandResources.BrandResources_TORVINIX_Default.ProductPublicKey;

                        // The order of assignments here differs from the other cases, with the
                        // names coming first. Each assignment is independent, so the order has no
                        // effect.
                        ProductBrandManager.ProductName = BrandResources.BrandResources_TORVINIX_Default.ProductName;
                        // Short name and company name, placed here with the product name instead
                        // of further down.
                        ProductBrandManager.ShortProductName = BrandResources.BrandResources_TORVINIX_Default.ShortProductName;
                        ProductBrandManager.CompanyName = BrandResources.BrandResources_TORVINIX_Default.CompanyName;

                        // The six executable and service names for the standard brand, copied as
                        // one block.
                        ProductBrandManager.ManagerExecutableName = BrandResources.BrandResources_TORVINIX_Default.ManagerExecutableName;
                        ProductBrandManager.EngineExecutableName = BrandResources.BrandResources_TORVINIX_Default.EngineExecutableName;
                        ProductBrandManager.ServiceExecutableName = BrandResources.BrandResources_TORVINIX_Default.ServiceExecutableName;
                        ProductBrandManager.ServiceName = BrandResources.BrandResources_TORVINIX_Default.ServiceName;
                        ProductBrandManager.ServiceMonitorExecutableName = BrandResources.BrandResources_TORVINIX_Default.ServiceMonitorExecutableName;
                        ProductBrandManager.ServiceMonitorName = BrandResources.BrandResources_TORVINIX_Default.ServiceMonitorName;

                        // These assignments go to the backing fields instead of the properties.
                        // The setters are plain pass-throughs, so the result is the same as in the
                        // other cases.
                        ProductBrandManager.setupWizard_FinalScreen = BrandResources.BrandResources_TORVINIX_Default.SetupWizard_FinalScreen;
                        // These writes bypass the setters. Because the setters do nothing but
                        // store, skipping them leaves the same values in place as assigning
                        // through the properties.
                        ProductBrandManager.setupWizard_FinalScreen_2 = BrandResources.BrandResources_TORVINIX_Default.SetupWizard_FinalScreen_2;
                        ProductBrandManager.setupWizard_FinalScreen_3 = BrandResources.BrandResources_TORVINIX_Default.SetupWizard_FinalScreen_3;
                        ProductBrandManager.setupWizard_FinalScreen_4 = BrandResources.BrandResources_TORVINIX_Default.SetupWizard_FinalScreen_4;
                        ProductBrandManager.restoreWizard_FinalScreen = BrandResources.BrandResources_TORVINIX_Default.RestoreWizard_FinalScreen;
                        ProductBrandManager.installer_ExitScreen = BrandResources.BrandResources_TORVINIX_Default.Installer_ExitScreen;

                        // Logo and icon fields, also written directly. The Icon field takes the
                        // standard brand's ProductIcon member, which must be an Icon for this to
                        // compile.
                        ProductBrandManager.productLogo_DarkBackground = BrandResources.BrandResources_TORVINIX_Default.ProductLogo_DarkBackground;
                        ProductBrandManager.productLogo_LightBackground = BrandResources.BrandResources_TORVINIX_Default.ProductLogo_LightBackground;
                        ProductBrandManager.productIcon = BrandResources.BrandResources_TORVINIX_Default.ProductIcon;
                        ProductBrandManager.animatedProductIcon = BrandResources.BrandResources_TORVINIX_Default.AnimatedProductIcon;

                        // Display values for the standard brand. Here BrowserLabel sits right
                        // after BrowserName, as in the first two branches.
                        ProductBrandManager.BrowserName = BrandResources.BrandResources_TORVINIX_Default.BrowserName;
                        ProductBrandManager.BrowserLabel = BrandResources.BrandResources_TORVINIX_Default.BrowserLabel;
                        ProductBrandManager.ReverseDeltaName = BrandResources.BrandResources_TORVINIX_Default.ReverseDeltaName;
                        ProductBrandManager.UiColorScheme = BrandResources.BrandResources_TORVINIX_Default.UIColourScheme;
                        ProductBrandManager.SelectedBubble = BrandResources.BrandResources_TORVINIX_Default.SelectedBubble;
                        ProductBrandManager.Banner = BrandResources.BrandResources_TORVINIX_Default.Banner;

                        // Support address and domain prefix, copied unchanged.
                        ProductBrandManager.SupportEmail = BrandResources.BrandResources_TORVINIX_Default.SupportEmail;
                        ProductBrandManager.AllowedDomainsPrefix = BrandResources.BrandResources_TORVINIX_Default.AllowedDomainsPrefix;

                        // The eight web-page addresses, in the same order as in every other
                        // branch.
                        ProductBrandManager.CompanyWebpage = BrandResources.BrandResources_TORVINIX_Default.CompanyWebpage;
                        ProductBrandManager.SupportWebpage = BrandResources.BrandResources_TORVINIX_Default.SupportWebpage;
                        ProductBrandManager.OnlineHelpWebpage = BrandResources.BrandResources_TORVINIX_Default.OnlineHelpWebpage;
                        ProductBrandManager.BuyNowWebpage = BrandResources.BrandResources_TORVINIX_Default.BuyNowWebpage;
                        ProductBrandManager.BuyNowWebpageWithDaysLeft = BrandResources.BrandResources_TORVINIX_Default.BuyNowWebpageWithDaysLeft;
                        ProductBrandManager.AutoGetStartedWebpage = BrandResources.BrandResources_TORVINIX_Default.AutoGetStartedWebpage;
                        ProductBrandManager.GetStartedWebpage = BrandResources.BrandResources_TORVINIX_Default.GetStartedWebpage;
                        ProductBrandManager.UninstallWebpage = BrandResources.BrandResources_TORVINIX_Default.UninstallWebpage;

                        // The drive image is copied first, then the drive name, keeping the pair
                        // from one brand set.
                        ProductBrandManager.DriveImage = BrandResources.BrandResources_TORVINIX_Default.DriveImage;
                        // DriveName is read from DeviceName, as in every case.
                        ProductBrandManager.DriveName = BrandResources.BrandResources_TORVINIX_Default.DeviceName;

                        // The ten tray icons for the standard brand, in declaration order.
                        ProductBrandManager.NotifyIcon0deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon0deg;
                        ProductBrandManager.NotifyIcon135deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon135deg;
                        ProductBrandManager.NotifyIconError = BrandResources.BrandResources_TORVINIX_Default.NotifyIconError;
                        ProductBrandManager.NotifyIconIdle = BrandResources.BrandResources_TORVINIX_Default.NotifyIconIdle;
                        ProductBrandManager.NotifyIcon180deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon180deg;
                        ProductBrandManager.NotifyIcon225deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon225deg;
                        ProductBrandManager.NotifyIcon270deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon270deg;
                        ProductBrandManager.NotifyIcon315deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon315deg;
                        ProductBrandManager.NotifyIcon45deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon45deg;
                        ProductBrandManager.NotifyIcon90deg = BrandResources.BrandResources_TORVINIX_Default.NotifyIcon90deg;

                        // The standard brand's folder and file names. Any build whose setting is
                        // unrecognised uses these paths.
                        ProductBrandManager._FENRIRO_DIR = BrandResources.BrandResources_TORVINIX_Default.FENRIRO_DIR;
                        // The remaining path fields of the standard brand, which bring the default
                        // branch to 58 assignments as well.
                        ProductBrandManager._ROOT_DEST = BrandResources.BrandResources_TORVINIX_Default.ROOT_DEST;
                        ProductBrandManager._XML_LOG = BrandResources.BrandResources_TORVINIX_Default.XML_LOG;
                        ProductBrandManager._ERROR_LOG = BrandResources.BrandResources_TORVINIX_Default.ERROR_LOG;
                        ProductBrandManager._XML_MASTER = BrandResources.BrandResources_TORVINIX_Default.XML_MASTER;
                        ProductBrandManager._FENRIRO_SUBDIR = BrandResources.BrandResources_TORVINIX_Default.FENRIRO_SUBDIR;
                        ProductBrandManager._XML_STATUS = BrandResources.BrandResources_TORVINIX_Default.XML_STATUS;
                        ProductBrandManager._SERVICE_DIR = BrandResources.BrandResources_TORVINIX_Default.SERVICE_DIR;

                        // Ends the default branch and, with it, the only work the static
                        // constructor does. The copied values stay in place until some caller uses
                        // a setter.
                        break;
                    }

            }
            #endregion
         }
        #endregion
    }
}
