// Names under which the app's code refers to existing things.
global using TelleLioApp = TelleLio.AndroidNS.BookItApp;
global using TelleLioCore = BookItCore;
global using AppLocalization = BookItCore.AppLocalization;
global using AlertView = TelleLio.AndroidNS.Extensions.AlertView;
global using PackageTypes = TelleLio.Models.Enums.Package.PackageTypes;
global using Package = TelleLio.Models.Enums.Package;
