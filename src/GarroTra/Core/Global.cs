/*
 * Startup step that resolves the data root, creates its folders and loads the stored
 * configuration.
 */
using System;
using GarroTra.Utilities;

namespace GarroTra.Core
{ 
    public static class Global
    {
        public const bool IsSingleInstance = false;

        public static void Init()
        {
            // This must come first, because the folder paths below and ConfigManager's files are
            // built from AppData.
            ConstantValues.AppData = Environment.ExpandEnvironmentVariables(ConstantValues.AppData);
            FileFolderHelper.CreateFolder(ConstantValues.AppData); // Create AppData config
            FileFolderHelper.CreateFolder(ConstantValues.AppDataLog);
            FileFolderHelper.CreateFolder(ConstantValues.AppDataConfig);
            FileFolderHelper.CreateFolder(ConstantValues.AppDataTemp);
            FileFolderHelper.CreateFolder(ConstantValues.AppDataReceive);
            ConfigManager.Instance.Init();
        }
    }
}
