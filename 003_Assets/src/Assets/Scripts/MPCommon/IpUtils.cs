/*
 * Parses address:port text into an IP endpoint and offers a non-throwing check built on the same
 * parser.
 */
using System;
using System.Net;

namespace MPCommon
{
    public static class IpUtils
    {
        public static IPEndPoint ParseIPEndPoint(string endPoint, int defaultPort = 0)
        {
            if (string.IsNullOrWhiteSpace(endPoint))
            {
                throw new ArgumentException("endPoint is empty");
            }

            endPoint = endPoint.Trim();
            var splittedValues = endPoint.Split(':');
            var ip = IPAddress.Parse(splittedValues[0]);
            int port = defaultPort;
            if (splittedValues.Length > 1 && !string.IsNullOrEmpty(splittedValues[1]))
            {
                port = int.Parse(splittedValues[1]);
            }

            return new IPEndPoint(ip, port);
        }

        public static bool CheckIPEndPoint(string endPoint)
        {
            try
            {
                ParseIPEndPoint(endPoint);
                return true;
            }
            catch (Exception)
            {
                // Any parse failure, including empty input or a bad address or port, becomes
                // false.
                return false;
            }
        }
    }
}
