/*
 * Reads and writes objects as XML or JSON files under a per-path lock and hides I/O failures
 * behind default values. A missing, empty or unparsable file loads as default(T), and an
 * unparsable file is moved aside with MoveErrorFileToBak. Types implementing dravivioISaveCheck
 * get a hash on save that an XML load verifies. Save errors are logged and swallowed rather than
 * thrown.
 */
using alroVel.IO;
using System;
using System.IO;
using System.Xml;

namespace alroVel
{
    public class dravivioFileLoader<T> : dravivioFileLoader
    {
        public static T LoadFromFile(string filePath)
        {
            T retVal;

            lock (GetLockObjectForPath(filePath))
            {
                try
                {
                    FileInfo fi = new FileInfo(filePath);
                    // A file for which FileNotEmpty is false counts as no data and returns
                    // default.
                    if (!fi.FileNotEmpty())
                    {
                        return default(T);
                    }

                    retVal = dravivioIOUtils.LoadXmlFromFile<T>(filePath, true);
                }
                catch (Exception ex)
                {
                    log.Error("LoadFromFile error, file: " + filePath, ex);

                    Exception baseEx = ex.GetBaseException();
                    // Only XML or invalid-operation failures move the file aside, so the next load
                    // does not trip on the same corrupt file. Other errors leave it in place.
                    if ((baseEx is XmlException) || (baseEx is InvalidOperationException))
                    {
                        dravivioIOUtils.MoveErrorFileToBak(filePath);
                    }

                    return default(T);
                }
            }

            dravivioISaveCheck iSaveCheck = retVal as dravivioISaveCheck;
            if (iSaveCheck == null)
            {
                return retVal;
            }

            // The hash was computed with CheckHash blank, so it is blanked again before the object
            // is re-serialized. A mismatch rejects the whole object as default. On a match the
            // stored hash is put back.
            string beforeCheckString = iSaveCheck.CheckHash;
            iSaveCheck.CheckHash = "";
            string checkString = dravivioSaveCheckValidator.GetSaveHash(retVal.SaveXmlToStringNoException());
            if (beforeCheckString != checkString)
            {
                log.Error("Validity check fail when loading file: " + filePath);
                return default(T);
            }
            iSaveCheck.CheckHash = beforeCheckString;

            return retVal;
        }

        public static T LoadFromFile(FileInfo file)
        {
            return LoadFromFile(file.FullName);
        }

        public static T LoadJsonFromFile(string filePath)
        {
            T retVal;

            lock (GetLockObjectForPath(filePath))
            {
                try
                {
                    FileInfo fi = new FileInfo(filePath);
                    if (!fi.FileNotEmpty())
                    {
                        return default(T);
                    }

                    retVal = JsonHelper.LoadJsonFromFile<T>(filePath);
                }
                catch (Exception ex)
                {
                    log.Error("LoadJsonFromFile error, file: " + filePath, ex);

                    Exception baseEx = ex.GetBaseException();
                    // The file is moved aside when the JSON exception is either the outer
                    // exception or the innermost one.
                    if ((ex is Newtonsoft.Json.JsonException) || (baseEx is Newtonsoft.Json.JsonException))
                    {
                        dravivioIOUtils.MoveErrorFileToBak(filePath);
                    }

                    return default(T);
                }
            }

            // JSON loads skip the dravivioISaveCheck verification.
            return retVal;
        }

        public static T LoadJsonFromFile(FileInfo file)
        {
            return LoadJsonFromFile(file.FullName);
        }

        public static void SaveToFile(string filePath, T obj)
        {
            SaveToFile(filePath, obj, (f, o) => f.SaveXmlToFile(o));
        }

        public static void SaveToFile(FileInfo file, T obj)
        {
            SaveToFile(file.FullName, obj);
        }

        public static void SaveJsonToFile(string filePath, T obj)
        {
            SaveToFile(filePath, obj, (f, o) => f.SaveJsonToFile(o));
        }

        public static void SaveJsonToFile(FileInfo file, T obj)
        {
            SaveJsonToFile(file.FullName, obj);
        }

        public static T[] LoadFromDirectory(string directoryPath)
        {
            DirectoryInfo dir = new DirectoryInfo(directoryPath);
            // Only XML files directly in this folder are read. Files that load as null or throw
            // are skipped.
            FileInfo[] files = dir.GetFiles("*.xml");

            var list = new System.Collections.Generic.List<T>();
            foreach (FileInfo f in files)
            {
                try
                {
                    T obj = LoadFromFile(f.FullName);
                    if (obj != null)
                    {
                        list.Add(obj);
                    }
                }
                catch { }
            }

            return list.ToArray();
        }

        /// <summary>
        /// The hash is set on the object before the lock is taken and is always computed from the
        /// XML form, even for JSON saves. An access-denied error also reports a disk access
        /// failure. Any other exception is only logged, so the caller never learns that a save
        /// failed.
        /// </summary>
        static void SaveToFile(string filePath, T obj, Action<T, string> saveFunc)
        {
            dravivioISaveCheck iSaveCheck = obj as dravivioISaveCheck;
            if (iSaveCheck != null)
            {
                iSaveCheck.CheckHash = ""; // set empty for serialize
                iSaveCheck.CheckHash = dravivioSaveCheckValidator.GetSaveHash(obj.SaveXmlToStringNoException());
            }

            lock (GetLockObjectForPath(filePath))
            {
                try
                {
                    saveFunc(obj, filePath);
                }
                catch (UnauthorizedAccessException e)
                {
                    log.Warn("SaveToFile UnauthorizedAccess file: " + filePath + ", message: " + e.Message);
                    BackendFatalErrorReporter.DiskAccessFail(false);
                }
                catch (Exception ex)
                {
                    log.Error("SaveToFile error, file:" + filePath, ex);
                }
            }
        }
    }
}
