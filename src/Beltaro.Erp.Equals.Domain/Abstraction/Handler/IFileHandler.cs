/*
 * Gathers file-system work behind one interface: listing files by pattern and depth, moving,
 * checking and deleting files, reading and writing whole text files in blocking or cancellable
 * async form, and reading a file's last write time or an LxFileInfo.
 */
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Abstraction.Handler
{
    public interface IFileHandler
    {
        List<string> GetFiles(string path, string searchPattern, SearchOption searchOption);
        void Move(string sourcePath, string destinationPath);
        bool Exists(string path);
        DateTime GetLastWriteTime(string path);
        LxFileInfo GetFileInfo(string path);
        void WriteAllText(string path, string contents);
        Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default);
        void Delete(string path);
        string ReadAllText(string path);
        Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default);
    }
}
