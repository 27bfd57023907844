// Stand-in for the XNA Game Studio 3.1 framework: storage. The one local device opens a
// container as a real folder under the user's local application-data folder, so saves persist.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal static readonly StorageDevice Local = new StorageDevice();

        private StorageDevice() { }

        public StorageContainer OpenContainer(string titleName)
        {
            if (string.IsNullOrEmpty(titleName))
            {
                throw new ArgumentNullException("titleName");
            }
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), titleName);
            Directory.CreateDirectory(path);
            return new StorageContainer(path);
        }
    }

    public class StorageContainer : IDisposable
    {
        private readonly string path;

        internal StorageContainer(string path) { this.path = path; }

        public string Path { get { return path; } }

        public void Dispose() { }
    }
}
