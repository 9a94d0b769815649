/*
 * Reads and writes objects as XML with XmlSerializer, and handles small file chores: picking an
 * unused file name, checking names, and deleting or renaming files. Loading and saving stack file,
 * then text reader or writer, then serializer; the file forms own the stream they open. The
 * NoException and Silently variants catch every exception, log it through the shared logger, and
 * return default, null or nothing instead.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;

namespace alroVel.IO
{
    public static class dravivioIOUtils
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public const int LargeBufferSize = 81920;
        public const int DefaultBufferSize = 4096;

        /// <summary>
        /// Tries format(0), format(1) and so on, and returns the first name not on disk. With
        /// log0.txt and log1.txt present and format i =&gt; $"log{i}.txt", it returns log2.txt.
        /// Only the FileInfo is returned; no file is created.
        /// </summary>
        public static FileInfo GenerateNewFile(this DirectoryInfo dir, Func<int, string> format)
        {
            int i = 0;
            FileInfo fi;
            do
            {
                fi = dir.CreateFileInfo(format(i));
                i++;
            }
            while (fi.Exists);
            return fi;
        }

        public static T LoadXmlFromFile<T>(string file, bool namespaces = true)
        {
            using (TextReader file_stream = new StreamReader(file))
            {
                // With XmlResolver set to null, the reader fetches no external DTDs or entities.
                // Passing namespaces as false turns off namespace processing.
                using (var xml_stream = new XmlTextReader(file_stream)
                {
                    WhitespaceHandling = WhitespaceHandling.Significant, //take xml spaces as they are
                    Normalization = true,
                    XmlResolver = null,
                    Namespaces = namespaces
                })
                {
                    var retVal = LoadXmlFromReader<T>(xml_stream);
                    return retVal; 
                }
            }
        }

        public static T LoadXmlFromFileNoException<T>(string file, bool namespaces = true)
        {
            try
            {
                return LoadXmlFromFile<T>(file, namespaces);
            }
            catch(Exception ex)
            {
                log.Warn($"Cannot read XML file: {file}", ex);
                return default(T);
            }
        }

        public static T LoadXmlFromReader<T>(XmlReader reader)
        { 
            // A new XmlSerializer is built on every call. Bad input surfaces as an
            // InvalidOperationException from Deserialize.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }

        public static T LoadXmlFromReader<T>(TextReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }

        public static T LoadXmlFromString<T>(this string xmlStr)
        {
            if(string.IsNullOrWhiteSpace(xmlStr))
            {
                return default(T);
            }
            using (TextReader reader = new StringReader(xmlStr))
            {
                return LoadXmlFromReader<T>(reader);
            }
        }

        /// <summary>
        /// Null deletes the file rather than writing an empty one; File.Delete does nothing if the
        /// file is already gone.
        /// </summary>
        public static void SaveXmlToFile(this object obj, string file)
        {
            if(obj == null)
            {
                File.Delete(file);
                return;
            }
            using (TextWriter writer = new StreamWriter(file))
            {
                SaveXmlToWriter(obj, writer);
            }
        }

        public static void SaveXmlToWriter(object obj, TextWriter writer)
        {
            if(obj == null)
            {
                return;
            }
            // This uses the runtime type, so a derived object is written as itself, and loading it
            // back needs that type as T.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            serializer.Serialize(writer, obj);
        }

        public static string SaveXmlToString(object obj)
        {
            if(obj == null)
            {
                return null;
            }
            var sb = new System.Text.StringBuilder(1024);
            // StringWriter reports UTF-16, so the XML declaration in the result says utf-16
            // whatever encoding the text is later stored in.
            using (TextWriter writer = new StringWriter(sb))
            {
                SaveXmlToWriter(obj, writer);
            }
            return sb.ToString();
        }

        public static string SaveXmlToStringNoException(this object obj)
        {
            try
            {
                return SaveXmlToString(obj);
            }
            catch(Exception ex)
            {
                log.Error($"SaveXmlToString error, type:{(obj==null ? "null" : obj.GetType().ToString())}", ex);
                return null;
            }
        }

        /// <summary>
        /// This only checks that the FileInfo constructor accepts the name; it does not check
        /// existence or access. A null name throws ArgumentNullException, which is an
        /// ArgumentException, so the method returns false.
        /// </summary>
        public static bool IsValidFileName(string filename)
        {
            try
            {
                new FileInfo(filename);
            }
            catch (ArgumentException) { return false; }
            catch (PathTooLongException) { return false; }
            catch (NotSupportedException) { return false; }
            return true; 
        }

        /// <summary>
        /// A zero-length file is deleted and reported as missing; if the delete fails, the failure
        /// is only logged. Exists and Length come from FileInfo's cached state, so call Refresh
        /// first if the file may have changed since it was read.
        /// </summary>
        public static bool FileNotEmpty(this FileInfo file)
        {
            if (!file.Exists)
                return false;
            if (file.Length <= 0)
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    log.Warn($"Cannot delete empty file: {file.FullName}", ex);
                }
                return false; 
            }
            return true;
        }

        /// <summary>
        /// Renames the file to path + ".err", replacing an older one, so data.xml becomes
        /// data.xml.err. Failures such as a missing source are logged and swallowed.
        /// </summary>
        public static void MoveErrorFileToBak(this string filePath)
        {
            try
            {
                var exceptionFileName = filePath + ".err";
                if(File.Exists(exceptionFileName))
                {
                    File.Delete(exceptionFileName);
                }
                File.Move(filePath, exceptionFileName);
            }
            catch (Exception ex)
            {
                log.Warn($"MoveErrorFileToBak failed: {ex}");
            }
        }

        public static void DeleteFileSilently(this string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                log.Error("Delete file error, file: " + filePath, ex); 
            }
        }
        public static void DeleteFileSilently(this FileInfo file)
        {
            if (file == null)
            {
                return;
            }
            try
            {
                file.Delete();
            }
            catch (Exception ex)
            {
                log.Error("Delete file error, file: " + file?.FullName, ex);
            } 
        }
    }
}
