/*
 * Deserializes Config/Site.config, found under the application base directory, into SiteConfigInfo
 * on first use and exposes its SiteInfo and SiteOption sections through static properties. Those
 * sections hold each setting as a plain string.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace ZoomLa.Components
{
    /// <summary>
    /// 网站配置，读取Config/Site.config
    /// </summary>
    public class SiteConfig
    {
        private static SiteConfigInfo config;
        private static SiteConfigInfo Config
        {
            get
            {
                // The file is read only on the first access and then cached in the static field,
                // so later edits to it are not seen by this process.
                if (config == null)
                {
                    using (FileStream fs = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Site.config")))
                    {
                        // A missing file or malformed XML throws here before config is assigned,
                        // so config stays null and the next access reads the file again.
                        config = (SiteConfigInfo)new XmlSerializer(typeof(SiteConfigInfo)).Deserialize(fs);
                    }
                }
                return config;
            }
        }
        public static SiteInfo SiteInfo { get { return Config.SiteInfo; } }
        public static SiteOption SiteOption { get { return Config.SiteOption; } }
    }
    [XmlRoot("SiteConfig")]
    public class SiteConfigInfo
    {
        public SiteInfo SiteInfo { get; set; }
        public SiteOption SiteOption { get; set; }
    }
    /// <summary>
    /// 网站信息
    /// </summary>
    public class SiteInfo
    {
        public string SiteName { get; set; }
        public string SiteUrl { get; set; }
        public string LogoUrl { get; set; }
        public string Webmaster { get; set; }
        public string WebmasterEmail { get; set; }
        public string MetaDescription { get; set; }
    }
    /// <summary>
    /// 网站选项
    /// </summary>
    public class SiteOption
    {
        /// <summary>
        /// 微信接口Token
        /// </summary>
        public string WxToken { get; set; }
        /// <summary>
        /// 微信默认回复
        /// </summary>
        public string WxTxtBox { get; set; }
    }
}
