/*
 * Writes the SDK's log messages through log4net to a file that rolls over by date. Init builds the
 * log4net configuration as XML in code, stores the target path in the global LogFileName property,
 * and then applies the configuration. Info, Error and Warn all forward to a single logger named
 * after this class.
 */
using log4net;
using System;
using System.IO;
using System.Xml;

namespace Sysadex.Naa.Sdk.NaaLogger
{
    public static class NaaSdkFileLogger
    {
        /// <summary>
        /// Public and mutable; a change made before Init moves the log folder, since
        /// CloudAgentLogPath reads it on each call.
        /// </summary>
        public static string ICAgentRootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "Brimerel_InstrumentAgent");
        /// <summary>
        /// Reflection yields this class's type, so the logger carries its full name.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region NAA Internal Logging

        /// <summary>
        /// Get Cloud Agent log Path
        /// </summary>
        /// <returns></returns>
        public static String CloudAgentLogPath()
        {
            return Path.Combine(ICAgentRootFolder, "Logs");
        }

        /// <summary>
        /// Initialize NAA Sdk Log4Net
        /// </summary>
        /// <param name="sysadexEnvironment">Environment type (TEST, DEV, STAGE, PROD)</param>
        public static void Init(string sysadexEnvironment)
        {
            try
            {
                // The property must be set before Configure, because the file element's
                // PatternString resolves %property{LogFileName} when the appender is configured.
                XmlElement configFile = GetLog4NetXMLElement();
                // PROD gives NAALog_PROD under the Logs folder; the appender adds the date suffix.
                var naalogfilename = "NAALog_" + sysadexEnvironment;
                string fullName = Path.Combine(CloudAgentLogPath(), naalogfilename);
                log4net.GlobalContext.Properties["LogFileName"] = fullName;
                log4net.Config.XmlConfigurator.Configure(configFile);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a general Exception that keeps only the original
                // message.
                throw new Exception("Failed logger initialization- " + ex.Message);
            }
        }

        /// <summary>
        /// Info log
        /// </summary>
        /// <param name="msg">verbose message</param>
        public static void Info(string msg)
        {
            _log.Info(msg);
        }

        /// <summary>
        /// Error log
        /// </summary>
        /// <param name="msg">verbose message</param>
        /// <param name="ex">caught exception</param>
        public static void Error(string msg, Exception ex)
        {
            _log.Error(msg, ex);
        }

        /// <summary>
        /// Warning log
        /// </summary>
        /// <param name="msg">verbose message</param>
        /// <param name="ex">caught exception</param>
        public static void Warn(string msg, Exception ex)
        {
            _log.Warn(msg, ex);
        }

        /// <summary>
        /// Get log4net xml log config file for NAA log
        /// </summary>
        /// <returns></returns>
        private static XmlElement GetLog4NetXMLElement()
        {
            String configString = null;
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                // Builds a single RollingFileAppender (utf-8, appending, rolling by date) and a
                // root logger at level All that refers to it.
                xmlWriter.WriteStartElement("log4net");
                xmlWriter.WriteStartElement("appender");
                xmlWriter.WriteStartAttribute("name");
                xmlWriter.WriteString("NAAFileAppender");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteStartAttribute("type");
                xmlWriter.WriteString("log4net.Appender.RollingFileAppender");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteStartElement("file");
                xmlWriter.WriteStartAttribute("type");
                xmlWriter.WriteString("log4net.Util.PatternString");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteStartAttribute("value");
                xmlWriter.WriteString("%property{LogFileName}");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("encoding");
                xmlWriter.WriteStartAttribute("value");
                xmlWriter.WriteString("utf-8");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("appendToFile");
                xmlWriter.WriteStartAttribute("value");
                xmlWriter.WriteString("true");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("rollingStyle");
                xmlWriter.WriteStartAttribute("value");
                xmlWriter.WriteString("Date");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("datePattern");
                xmlWriter.WriteStartAttribute("value");
                // The quoted parts are literal, and staticLogFileName is false, so each day writes
                // to the base name plus an underscore, the eight-digit date and .log.
                xmlWriter.WriteString("'_'yyyyMMdd'.log'");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("staticLogFileName");
                xmlWriter.WriteStartAttribute("value");
                xmlWriter.WriteString("false");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("layout");
                xmlWriter.WriteStartAttribute("type");
                xmlWriter.WriteString("log4net.Layout.PatternLayout");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteStartElement("conversionPattern");
                xmlWriter.WriteStartAttribute("value");
                // Each line has the timestamp, level, thread, type and method of the caller, then
                // the message.
                xmlWriter.WriteString("%date %level [%thread] %type.%method - %message%n");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("root");
                xmlWriter.WriteStartElement("level");
                xmlWriter.WriteStartAttribute("value");
                // All lets every level through, so Info, Warn and Error are all written.
                xmlWriter.WriteString("All");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteStartElement("appender-ref");
                xmlWriter.WriteStartAttribute("ref");
                xmlWriter.WriteString("NAAFileAppender");
                xmlWriter.WriteEndAttribute();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                configString = stringWriter.ToString();
            }

            XmlDocument xmlDoc = new XmlDocument();
            // Parsed back into a document because XmlConfigurator.Configure takes an XmlElement.
            xmlDoc.LoadXml(configString);
            return xmlDoc.DocumentElement;
        }
        #endregion
    }
}
