// Stand-in of the Unity engine API: WWWForm, a form body: multipart when a file is added, urlencoded otherwise.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, string value)> m_Fields = new List<(string, string)>();
        readonly List<(string name, byte[] data, string fileName, string mimeType)> m_Files = new List<(string, byte[], string, string)>();
        readonly string m_Boundary = Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) => m_Fields.Add((fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            m_Files.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = m_Files.Count > 0 ? $"multipart/form-data; boundary=\"{m_Boundary}\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                if (m_Files.Count == 0)
                {
                    var pairs = new List<KeyValuePair<string, string>>();
                    foreach (var f in m_Fields) pairs.Add(new KeyValuePair<string, string>(f.name, f.value));
                    return new FormUrlEncodedContent(pairs).ReadAsByteArrayAsync().Result;
                }
                using var content = new MultipartFormDataContent(m_Boundary);
                foreach (var f in m_Fields) content.Add(new StringContent(f.value), f.name);
                foreach (var f in m_Files)
                {
                    var file = new ByteArrayContent(f.data ?? Array.Empty<byte>());
                    file.Headers.ContentType = MediaTypeHeaderValue.Parse(f.mimeType);
                    content.Add(file, f.name, f.fileName);
                }
                return content.ReadAsByteArrayAsync().Result;
            }
        }
    }
}
