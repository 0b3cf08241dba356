/*
 * Wraps System.IO file operations so that every path, which callers write with backslash
 * separators, goes through Local before it reaches the file system. Writes and moves first create
 * the target's folder through ValidateDirectory, while reads, lookups and deletes use the path as
 * given. A missing folder makes GetFiles return an empty list, and a missing file makes Delete do
 * nothing, instead of throwing.
 */
using Beltaro.Erp.Equals.Domain.Abstraction.Handler;
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Handler
{
    public class FileHandler : IFileHandler
	{

		public List<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
		{
			var lista = new List<string>();

			if (Directory.Exists(Local(path)))
			{
				lista = Directory.GetFiles(Local(path), searchPattern, searchOption).ToList();
			}

			return lista;
		}

		public void Move(string sourcePath, string destinationPath)
		{
			ValidateDirectory(destinationPath);
			// The final argument makes this overwrite an existing destination file.
			File.Move(Local(sourcePath), Local(destinationPath), true);
		}

		public bool Exists(string path) => File.Exists(Local(path));

		public DateTime GetLastWriteTime(string path) => File.GetLastWriteTime(Local(path));

		public LxFileInfo GetFileInfo(string path)
		{
			var fileInfo = new FileInfo(Local(path));

			return new LxFileInfo
			{
				FullName = fileInfo.FullName,
				Name = fileInfo.Name,
				LastWriteTime = GetLastWriteTime(path)
			};

		}

		public void WriteAllText(string path, string contents)
		{
			ValidateDirectory(path);
			File.WriteAllText(Local(path), contents);
		}

		/// <summary>
		/// Unlike WriteAllText, this does not create the folder, so it must already exist.
		/// </summary>
		public async Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default) => await File.WriteAllTextAsync(Local(path), contents, cancellationToken);

		public void Delete(string path)
		{
			if (File.Exists(Local(path)))
				File.Delete(Local(path));
		}

		public string ReadAllText(string path) => File.ReadAllText(Local(path));

		public async Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default) => await File.ReadAllTextAsync(Local(path), cancellationToken);

		private static void ValidateDirectory(string path)
		{
			// The folder is everything before the last backslash, so out\loja\a.json gives
			// out\loja, which becomes out/loja where the separator is '/'. A path with no
			// backslash makes the range throw.
			var directory = Local(path[..path.LastIndexOf('\\')]);
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
		}

		/// <summary>
		/// The services build paths with backslashes; they become the platform's separator here, the
		/// one place paths reach the file system (no change on Windows).
		/// </summary>
		private static string Local(string path) => path.Replace('\\', Path.DirectorySeparatorChar);
	}
}
