// Stand-in for Microsoft.Xna.Framework.Storage (the console's storage device), which MonoGame does
// not have. The selector picks this machine's one device at once, and each container is a folder
// SavedGames/<program>/<container> under the user's home.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// The selector's StorageDevice opens StorageContainer objects whose file calls all work inside
    /// one folder.
    /// </summary>
    public sealed class StorageDevice
    {
        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return Done(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Task<object>)result).Result;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SavedGames", AppDomain.CurrentDomain.FriendlyName, displayName);
            Directory.CreateDirectory(folder);

            return Done(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Task<object>)result).Result;
        }

        static IAsyncResult Done(object answer, AsyncCallback callback, object state)
        {
            TaskCompletionSource<object> done = new TaskCompletionSource<object>(state);
            done.SetResult(answer);

            if (callback != null) callback(done.Task);
            return done.Task;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string Folder;

        internal StorageContainer(string folder)
        {
            Folder = folder;
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(Folder, file)); }

        public void DeleteFile(string file) { File.Delete(Path.Combine(Folder, file)); }

        public Stream CreateFile(string file) { return File.Create(Path.Combine(Folder, file)); }

        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(Folder, file), mode); }

        /// <summary>
        /// Empty here: writes reach the disk through each stream, so disposing the container
        /// commits nothing.
        /// </summary>
        public void Dispose() { }
    }
}
