/*
 * Starts the configuration tool: it refuses to run a second copy, loads appsettings.json from the
 * parent of the current directory, and optionally layers a settings file from the data root over
 * it. It then runs the main form. Configuration is exposed through the static property, and the
 * data root is copied into VarGlobals.
 */
using Jalsanix_Cloud_Online_Orders_Cfg.Classes;
using System.Diagnostics;
using Microsoft.Extensions.Configuration;

namespace Jalsanix_Cloud_Online_Orders_Cfg
{
    internal static class Program
    {
        public static IConfiguration? Configuration { get; private set; }

        [STAThread]
        static void Main()
        {
            // Counting processes by this executable's name includes this one, so more than one
            // means another copy is running.
            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                MessageBox.Show("Application already running!!", "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //Read Path
            string? localFile = Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), ".."), "appsettings.json");
            if (File.Exists(localFile))
            {
                var builder = new ConfigurationBuilder().SetBasePath(Directory.GetCurrentDirectory()).AddJsonFile(localFile, optional: true, reloadOnChange: true);
                Configuration = builder.Build();
                // RootDataPath decides where the second file lives, so the builder is built once
                // to read it and again after adding that file; the later file's values override
                // earlier ones with the same key.
                VarGlobals.GlobalRootDocsPath = Configuration["RootDataPath"];
                if (!string.IsNullOrEmpty(VarGlobals.GlobalRootDocsPath))
                {
                    builder.AddJsonFile(Path.Combine(VarGlobals.GlobalRootDocsPath, @"data\settings.json"), optional: true, reloadOnChange: true);
                    Configuration = builder.Build();
                }
            }
            else
            {
                MessageBox.Show("Appsettings not found!!", "Error!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            ApplicationConfiguration.Initialize();
            Application.Run(new FrmMain());
        }

        /// <summary>
        /// Depth-first search: checks each subfolder of baseDirectory, recursing into it before
        /// moving to the next, and returns the first match or null; files directly in baseDirectory
        /// are not checked.
        /// </summary>
        private static string? FindFile(string baseDirectory, string fileName)
        {
            foreach (var directory in Directory.GetDirectories(baseDirectory))
            {
                var filePath = Path.Combine(directory, fileName);
                if (File.Exists(filePath))
                {
                    return filePath;
                }

                var foundFilePath = FindFile(directory, fileName);
                if (foundFilePath != null)
                {
                    return foundFilePath;
                }
            }

            return null;
        }
    }
}
