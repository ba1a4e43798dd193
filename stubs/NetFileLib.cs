// Stand-in for the maker's NetFileLib.Wcf.Client library: the folders of the user's files and the
// server's names for them.
using System;
using System.IO;

namespace NetFileLib.Wcf.Client
{
    public class FolderManager
    {
        private static readonly FolderManager instance = new FolderManager();

        public static FolderManager Get()
        {
            return instance;
        }

        /// <summary>
        /// SIMULATOR_VOCAL_DIR, else VocalSounds in the user's documents.
        /// </summary>
        public string GetUserVocalSoundBaseDirectory()
        {
            return Environment.GetEnvironmentVariable("SIMULATOR_VOCAL_DIR")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "VocalSounds");
        }

        /// <summary>
        /// The file's path in the session folder, as the server names it.
        /// </summary>
        public string MakeRelativeServerPath(string fileName)
        {
            return Path.Combine("{Session}", fileName);
        }
    }
}
