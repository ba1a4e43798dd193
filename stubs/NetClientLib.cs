// Stand-in for the maker's NetClientLib library, the connection to the simulator's server. The
// server's file store is a local folder: SIMULATOR_SERVER_DIR, else SimulatorServer in the temp
// directory; "{Session}" names its Session subfolder.
using System;
using System.IO;
using System.Linq;
using NetDataLib;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace NetClientLib
{
    public class NetClientManager
    {
        private static readonly NetClientManager instance = new NetClientManager();

        public static NetClientManager sGet()
        {
            return instance;
        }

        /// <summary>
        /// The names of the matching files in the folder, relative to it; none where it is missing.
        /// </summary>
        public string[] getFilesInDirectory(string folder, bool recursive, string pattern)
        {
            string directory = LocalPath(folder);
            if (!Directory.Exists(directory))
                return new string[0];

            return Directory.GetFiles(directory, pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Select(file => file.Substring(directory.Length).TrimStart(Path.DirectorySeparatorChar)).ToArray();
        }

        /// <summary>
        /// The names, without extension, of the presets stored for the response.
        /// </summary>
        public string[] getAuscultationPresets(string responseName)
        {
            return getFilesInDirectory(Path.Combine("Auscultation", responseName), false, "*")
                .Select(Path.GetFileNameWithoutExtension).ToArray();
        }

        /// <summary>
        /// Copies the file to the server path, then tells done whether the copy succeeded.
        /// </summary>
        public void uploadFile(string localPath, string serverPath, Action<string, object, bool> done, object state)
        {
            bool copied = true;
            try
            {
                string target = LocalPath(serverPath);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(localPath, target, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                copied = false;
            }
            done(localPath, state, copied);
        }

        /// <summary>
        /// Appends the event id and its values as one line to the session's events.log.
        /// </summary>
        public void eventOccurred(EventValue value)
        {
            string log = LocalPath(Path.Combine("{Session}", "events.log"));
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.AppendAllText(log, string.Join(";", new[] { value.eventId }.Concat(value.values ?? new string[0])) + Environment.NewLine);
        }

        private static string LocalPath(string serverPath)
        {
            string root = Environment.GetEnvironmentVariable("SIMULATOR_SERVER_DIR")
                ?? Path.Combine(Path.GetTempPath(), "SimulatorServer");
            return Path.Combine(root, serverPath.Replace("{Session}", "Session"));
        }
    }

    public class SessionManager
    {
        private static readonly SessionManager instance = new SessionManager();

        public static SessionManager get()
        {
            return instance;
        }

        /// <summary>
        /// The type of the connected manikin, set by whoever connects.
        /// </summary>
        public ManikinNameEnum ManikinType { get; set; }
    }
}
