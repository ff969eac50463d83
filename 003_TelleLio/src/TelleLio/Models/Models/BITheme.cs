/*
 * Holds a visual theme: a name, an app name, colour settings stored as strings and image data
 * stored as byte arrays.
 */
namespace TelleLio.Models.Models
{
using System;

    public class BITheme
    {
        public BITheme()
        {
        }

        public Int64 ThemeId { get; set; }
        public string ThemeName { get; set; }
        public string AppName { get; set; }
        public string AppIconRgb { get; set; }
        /// <summary>
        /// Image fields are not set in the constructor, so they stay null until filled.
        /// </summary>
        public byte[] AppLogo { get; set; }
        public byte[] AppLogoDesign { get; set; }
		public string SplashRgb { get; set; }
		public byte[] SplashImage { get; set; }
		public byte[] SplashLogo { get; set; }
        public string ColorPrimaryRgb { get; set; }
        public string ColorSecondaryRgb { get; set; }
        public string ColorActionRgb { get; set; }
        public string BackgroundRgb { get; set; }
        public byte[] BackgroundImage { get; set; }
        public string TopMenuIconRgb { get; set; }
        public string FooterMenuRgb { get; set; }
        public string FooterMenuIconRgb { get; set; }
    }
}
