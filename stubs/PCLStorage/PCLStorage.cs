// Stand-in for PCLStorage (not served here): the app's local data folder with real folders and files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }
    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<string> ReadAllTextAsync();
        Task WriteAllTextAsync(string contents);
        Task DeleteAsync(CancellationToken cancellationToken = default);
        Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting, CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new LocalFileSystem();
    }

    class LocalFileSystem : IFileSystem
    {
        /// <summary>The app's local data folder (the user's local application data).</summary>
        public IFolder LocalStorage
        {
            get
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(path);
                return new LocalFolder(path);
            }
        }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            string path = Target(desiredName, option, Directory.Exists);
            if (option == CreationCollisionOption.ReplaceExisting && Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            string path = Target(desiredName, option, File.Exists);
            if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path)) File.WriteAllText(path, "");
            return Task.FromResult<IFile>(new LocalFile(path));
        }

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default)
        {
            // Here and in every member of this file the cancellation token is ignored; PCLStorage
            // checks it before touching the disk.
            IList<IFile> files = Directory.GetFiles(Path).OrderBy(f => f).Select(f => (IFile)new LocalFile(f)).ToList();
            return Task.FromResult(files);
        }

        string Target(string name, CreationCollisionOption option, Func<string, bool> exists)
        {
            string path = System.IO.Path.Combine(Path, name);
            if (!exists(path) || option == CreationCollisionOption.OpenIfExists || option == CreationCollisionOption.ReplaceExisting) return path;
            if (option == CreationCollisionOption.FailIfExists) throw new IOException("Exists already: " + path);
            for (int i = 2; ; i++)
            {
                string unique = System.IO.Path.Combine(Path, System.IO.Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + System.IO.Path.GetExtension(name));
                if (!exists(unique)) return unique;
            }
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; private set; }

        public Task<string> ReadAllTextAsync() => File.ReadAllTextAsync(Path);
        public Task WriteAllTextAsync(string contents) => File.WriteAllTextAsync(Path, contents);

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            // A missing file passes silently here, where PCLStorage throws a
            // FileNotFoundException.
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting, CancellationToken cancellationToken = default)
        {
            // GenerateUniqueName is treated like FailIfExists, so an existing target throws;
            // PCLStorage would pick a new name instead.
            File.Move(Path, newPath, collisionOption == NameCollisionOption.ReplaceExisting);
            Path = newPath;
            return Task.CompletedTask;
        }
    }
}
