// Stand-in for the outside Sysato.Utility and Sysato.Module.Oss namespaces: the id generator
// contract and object storage on local disk (a folder per bucket under the "Oss:Root" setting).
using Microsoft.Extensions.Configuration;
using Moonlit.DependencyInjection;

namespace Sysato.Utility
{
    public interface IIdGenerator
    {
        long GetNext(string key);
    }
}

namespace Sysato.Module.Oss
{
    public class FileUploadInput
    {
        public List<FileUploadInputItem> Files { get; set; } = new();
    }

    public class FileUploadInputItem
    {
        public string FileName { get; set; }

        /// <summary>The file's bytes in Base64.</summary>
        public string FileContent { get; set; }
    }

    public class UploadFileResultEntry
    {
        public string FileName { get; set; }

        public string Url { get; set; }
    }

    public interface IFileClient
    {
        Task<List<UploadFileResultEntry>> Save(string rootPath, string bucket, FileUploadInput input);
    }

    /// <summary>Writes each decoded file to {Oss:Root}/{bucket}/{rootPath}/{name}; the URL is that path.</summary>
    public class LocalFileClient : IFileClient, IScopedDependency
    {
        private readonly IConfiguration _configuration;

        public LocalFileClient(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public async Task<List<UploadFileResultEntry>> Save(string rootPath, string bucket, FileUploadInput input)
        {
            var root = _configuration["Oss:Root"] ?? "data/oss";
            var result = new List<UploadFileResultEntry>();
            foreach (var file in input.Files)
            {
                var name = Path.GetFileName(file.FileName);
                var relative = $"{bucket}/{rootPath.Trim('/')}/{name}";
                var fullPath = Path.Join(root, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
                await File.WriteAllBytesAsync(fullPath, Convert.FromBase64String(file.FileContent));
                result.Add(new UploadFileResultEntry { FileName = name, Url = "/oss/" + relative });
            }

            return result;
        }
    }
}
