using Beltaro.Erp.Equals.Domain.Abstraction.Handler;
using Beltaro.Erp.Equals.Entity.Model;

namespace Beltaro.Erp.Equals.Domain.Handler
{
    public class FileHandler : IFileHandler
	{

		/// <summary>
		/// A missing directory gives an empty list instead of an exception.
		/// </summary>
		public List<string> GetFiles(string path, string searchPattern, SearchOption searchOption)
		{
			var lista = new List<string>();

			if (Directory.Exists(path))
			{
				lista = Directory.GetFiles(path, searchPattern, searchOption).ToList();
			}

			return lista;
		}

		public void Move(string sourcePath, string destinationPath)
		{
			ValidateDirectory(destinationPath);
			// Overwrites any file already at the destination.
			File.Move(sourcePath, destinationPath, true);
		}

		public bool Exists(string path) => File.Exists(path);

		public DateTime GetLastWriteTime(string path) => File.GetLastWriteTime(path);

		public LxFileInfo GetFileInfo(string path)
		{
			var fileInfo = new FileInfo(path);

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
			File.WriteAllText(path, contents);
		}

		/// <summary>
		/// Unlike WriteAllText, this does not create the parent folder first.
		/// </summary>
		public async Task WriteAllTextAsync(string path, string contents, CancellationToken cancellationToken = default) => await File.WriteAllTextAsync(path, contents, cancellationToken);

		public void Delete(string path)
		{
			if (File.Exists(path))
				File.Delete(path);
		}

		public string ReadAllText(string path) => File.ReadAllText(path);

		public async Task<string> ReadAllTextAsync(string path, CancellationToken cancellationToken = default) => await File.ReadAllTextAsync(path, cancellationToken);

		/// <summary>
		/// Creates the parent folder of a file path, cut at the last backslash; a path without a
		/// backslash makes LastIndexOf return -1 and the range throw.
		/// </summary>
		private static void ValidateDirectory(string path)
		{
			var directory = path[..path.LastIndexOf('\\')];
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
		}
	}
}
