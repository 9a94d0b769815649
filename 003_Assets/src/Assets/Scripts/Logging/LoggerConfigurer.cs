/*
 * Chooses and installs the logging configuration. An XML file in the persistent data folder takes
 * precedence if present. Otherwise a bundled text resource is parsed, and its file target may be
 * redirected by a command-line path. Either way, existing loggers are then reconfigured to pick up
 * the new settings.
 */
using System.IO;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using AiUnity.NLog.Core.Config;
using Assets.Scripts.Utils;
using UnityEngine;


namespace PeldaRia.Logging
{
    public static class LoggerConfigurer
    {
        public static void Configure()
        {
            if (!LoadCustomConfig())
            {
                LoadDefaultConfig();
            }

            NLogManager.Instance.ReconfigExistingLoggers();
        }

        static string AssetName
        {
            get
            {
                // Editor runs use a separate config name: for example, NLogEditor.xml instead of
                // NLog.xml in the persistent data folder.
                return Application.isEditor ? "NLogEditor" : "NLog";
            }
        }
        
        static bool LoadCustomConfig()
        {
            string customLogFileName = AssetName + ".xml";
            string customLogFile = Path.Combine(Application.persistentDataPath, customLogFileName);
            if (!File.Exists(customLogFile))
            {
                return false;
            }

            Debug.Log("Loading custom log config file.");
            var config = new XmlLoggingConfiguration(customLogFile, true);
            NLogManager.Instance.Configuration = config;
            return true;
        }

        static void LoadDefaultConfig()
        {
            // A missing resource yields null here, which is treated like an empty asset: an error
            // is logged and the configuration is left unchanged.
            string xmlString = Resources.Load<TextAsset>(AssetName)?.text;
            if (string.IsNullOrEmpty(xmlString))
            {
                Debug.LogError("Default log config not found.");
                return;
            }

            var config = new XmlLoggingConfiguration(xmlString, null);
            SetFileNameFromArgs(config);
            NLogManager.Instance.Configuration = config;
        }

        static void SetFileNameFromArgs(LoggingConfiguration config)
        {
            var argsParser = new CommandLineArgsParser();
            string filePath = argsParser.LogFilePath;
            if (string.IsNullOrEmpty(filePath)) 
            {
                return;
            }

            // Only a target named File of type SydenorFileTarget is redirected; any other type
            // makes the cast null, and the path is ignored.
            var fileTarget = config.FindTargetByName("File") as SydenorFileTarget;
            if (fileTarget == null)
            {
                return;
            }
                
            Debug.Log("Logger custom config file path from args: " + filePath);
			fileTarget.FileName = filePath;
		}
	}
}
