/*
 * Address and file-path templates whose $...$ tokens PathUtils.GetExpandedPath replaces at run
 * time.
 */
using InstallDir = IXVEVO.Common.Utils.PathUtils;

namespace IXVEVO.Common.Utils
{
    public static class ConfigInfo
    {
        public const string BASE_ADDRESS       = @"$PROTOCOL$://$LOCALHOST$:$PORT$";
        /// <summary>
        /// Always plain http, whatever the EnableHTTPS setting says.
        /// </summary>
        public const string WSTRANSFER_ADDRESS = @"http://$LOCALHOST$:$PORT$";

        public static string CONFIG_FILE = @"$INSTALLDIR$\ProxyServiceConfig.xml";
        public static string PROBE_MATCH_TEMPLATE = @"$INSTALLDIR$\ProbeMatchTemplate.xml";
    }
}
