// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage: the Xbox storage device. Here the one
// device is the disk, and a container is the folder SavedGames/NAME under the user's local
// application data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        private static readonly StorageDevice disk = new StorageDevice();

        public bool IsConnected
        {
            get { return true; }
        }

        /// <summary>
        /// There is no selector: completes at once with the one device.
        /// </summary>
        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(state, disk, callback);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.Create), "SavedGames", displayName);
            Directory.CreateDirectory(folder);
            return new CompletedAsyncResult(state, new StorageContainer(folder), callback);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedAsyncResult)result).Result;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        private readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(folder, file), fileMode);
        }

        public void Dispose()
        {
        }
    }
}
