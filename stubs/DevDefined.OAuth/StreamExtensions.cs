// Stands in for DevDefined.OAuth.Utility.StreamExtensions: reads a web response's body as text.
using System.IO;
using System.Net;

namespace DevDefined.OAuth.Utility
{
    public static class StreamExtensions
    {
        public static string ReadToEnd(this WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
