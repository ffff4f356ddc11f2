/*
 * Appends timestamped lines to a log file, filtered twice: once by the level named in the service
 * config and once by the severity given to the constructor. The constructor reads the config's
 * LogLevel element, so it throws if the config file cannot be loaded. Each write opens, appends to
 * and closes the file, and write failures are ignored.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Xml;

namespace IXVEVO.Common.Utils
{
    public class Logger
    {
        public const string XPATH_LOG_LEVEL = "/ProxyServiceConfig/LogLevel";

        private string _LogPath;
        public string LogPath
        {
            get
            {
                return _LogPath;
            }
            set
            {
                _LogPath = value;
            }
        }

        private EnumLogSeverity _eLogSeverity;
        public EnumLogSeverity LogSeverity
        {
            get
            {
                return _eLogSeverity;
            }
            set
            {
                _eLogSeverity = value;
            }
        }

        /// <summary>
        /// Parameterized constructor for logger class.
        /// </summary>
        /// <param name="logPath"></param>
        /// <param name="eLogSeverity"></param>
        public Logger(string logPath, EnumLogSeverity eLogSeverity)
        {
            LogPath = logPath;
            LogSeverity = eLogSeverity;
            IsLoggingEnabled();
        }

        /// <summary>
        /// Level used when LogLevel is missing or holds unrecognized text.
        /// </summary>
        int _LogLevel = (int)EnumLogSeverity.Error;

        private void IsLoggingEnabled()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
           
            xmlDoc.Load(PathUtils.GetExpandedPath(ConfigInfo.CONFIG_FILE));
            XmlElement root = xmlDoc.DocumentElement;
            XmlNodeList nodeList;
            nodeList = root.SelectNodes(XPATH_LOG_LEVEL);
            if (nodeList != null && nodeList.Count > 0)
            {
                XmlNode xmlNode = nodeList[0];
                // Compared case-insensitively; no text selects MustWrite.
                string sValue = xmlNode.InnerXml;
                if(string.Compare(sValue, "Error", true) == 0)
                {
                    _LogLevel = (int)EnumLogSeverity.Error;
                }
                else if (string.Compare(sValue, "Message", true) == 0)
                {
                    _LogLevel = (int)EnumLogSeverity.Message;
                }
                else if (string.Compare(sValue, "Warning", true) == 0)
                {
                    _LogLevel = (int)EnumLogSeverity.Warning;
                }
                else if (string.Compare(sValue, "All", true) == 0)
                {
                    _LogLevel = (int)EnumLogSeverity.All;
                }
            }
           
        }
        

        /// <summary>
        /// To log message to file . 
        /// Levels of logs are Error, Warning, Message and All
        /// </summary>
        /// <param name="content"></param>
        /// <param name="eLogSeverity"></param>
        public void WriteLine(string content, EnumLogSeverity eLogSeverity)
        {
            // This condition check if logged status is enabled or not
            if (_LogLevel == (int)eLogSeverity || _LogLevel == (int)(EnumLogSeverity.All) || (eLogSeverity == EnumLogSeverity.MustWrite))
            {
                // The config gate above needs an exact level match, not a threshold: with LogLevel
                // Warning (2), Error lines are dropped too. The check below then drops severities
                // numbered above the constructor's LogSeverity. For example, LogSeverity Message
                // (3) lets Warning through but stops MustWrite (4), even though MustWrite passed
                // the first gate.
                try
                {
                    if ((int)eLogSeverity <= (int)LogSeverity)
                    {
                        // Opens the file in append mode each time, creating it if absent; each
                        // line carries the process id and the local time.
                        StreamWriter sw = new StreamWriter(LogPath, true);
                        string logLine = "[ProcessID:" + Process.GetCurrentProcess().Id.ToString()
                            + ", Time:" + System.DateTime.Now.ToString()
                            + ", " + eLogSeverity
                            + "] "
                            + content;
                        sw.WriteLine(logLine);
                        sw.Close();
                    }
                }
                catch (Exception )
                {
                }
            }
        }
    }
}
