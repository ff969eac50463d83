// Names under which the app's code refers to existing things.
global using TelleLioApp = TelleLio.AndroidNS.BookItApp;
global using TelleLioCore = BookItCore;
global using AppLocalization = BookItCore.AppLocalization;
global using SharedCoreBookIt = SharedCore;
global using ApplicationType = SharedCore.AppType;
global using AlertView = TelleLio.AndroidNS.Extensions.AlertView;
global using ThemeManager = TelleLio.AndroidNS.Helpers.ThemeHelper.ThemeSetting;
global using IAppTheme = TelleLio.AndroidNS.Helpers.ThemeHelper.ThemeSetting;
global using PackageTypes = TelleLio.Models.Enums.Package.PackageTypes;
global using Package = TelleLio.Models.Enums.Package;
global using PaymentProcessingType = TelleLio.Models.Enums.PaymentTypeEnum;
global using EPriceType = TelleLio.AndroidNS.VariablePriceType;
global using MediaTypes = SharedCore.Enums.ResourceType;
