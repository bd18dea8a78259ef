/*
 * A single shared NLog logger, configured once by the private constructor when the static instance
 * is built. Callers reach it only through GetInstance().Logger.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;

namespace BrinoLia.UI.Tools
{
    /// <summary>
    /// Writes to BrinoLia\logs\BrinoLia.log in the user's local application data folder.
    /// </summary>
    public class RadarLogger
    {
        private static readonly RadarLogger instance = new RadarLogger();

        public Logger Logger { get; }

        private RadarLogger()
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BrinoLia", "logs", "BrinoLia.log")
            };
            // Every log level goes to the one file target.
            config.AddRuleForAllLevels(file);
            // Replaces the global NLog configuration, so any rules set up elsewhere before this
            // are lost.
            LogManager.Configuration = config;
            Logger = LogManager.GetLogger("BrinoLia");
        }

        public static RadarLogger GetInstance()
        {
            return instance;
        }
    }
}
