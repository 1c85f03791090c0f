using System.IO;
using RenbeTor.Helpers.Common;
using Xunit;

// The tests share the program's storage folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenbeTor.Tests
{
    /// <summary>
    /// Empties the program's storage folder (CallMi.config, the XML files, Archive, Logs ...).
    /// </summary>
    static class Storage
    {
        public static string Path
        {
            get { return ProductIdentifiers.StorageFilePath; }
        }

        public static string Clean()
        {
            string path = Path;
            foreach (string file in Directory.GetFiles(path))
            {
                File.Delete(file);
            }
            foreach (string dir in Directory.GetDirectories(path))
            {
                Directory.Delete(dir, true);
            }
            return path;
        }
    }
}
