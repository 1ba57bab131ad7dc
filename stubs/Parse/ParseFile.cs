// Stand-in for the Parse .NET SDK's ParseFile (the SDK is not served here): saving posts the bytes
// to /files/{name}; the server's name and address are taken from the answer.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Parse
{
    public class ParseFile
    {
        private readonly byte[] _data;

        public ParseFile(string name, byte[] data)
        {
            Name = name;
            _data = data;
        }

        internal ParseFile(string name, Uri url)
        {
            Name = name;
            Url = url;
        }

        public string Name { get; private set; }
        public Uri Url { get; private set; }
        public bool IsDirty => Url == null;

        /// <summary>
        /// Reports 0 before the upload and 1 once the server has stored the file.
        /// </summary>
        public async Task SaveAsync(IProgress<ParseUploadProgressEventArgs> progress)
        {
            progress?.Report(new ParseUploadProgressEventArgs { Progress = 0 });
            var content = new ByteArrayContent(_data);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            JObject answer = await ParseClient.RequestAsync(HttpMethod.Post, "files/" + Uri.EscapeDataString(Name), content);
            Name = (string)answer["name"];
            Url = new Uri((string)answer["url"]);
            progress?.Report(new ParseUploadProgressEventArgs { Progress = 1 });
        }

        internal JObject ToJson()
        {
            if (IsDirty)
            {
                throw new InvalidOperationException("Cannot refer to an unsaved ParseFile");
            }
            return new JObject { ["__type"] = "File", ["name"] = Name, ["url"] = Url.ToString() };
        }
    }

    public class ParseUploadProgressEventArgs : EventArgs
    {
        public double Progress { get; set; }
    }
}
