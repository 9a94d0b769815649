/*
 * Keeps a user's activities on disk. Each one is an activity_*.xml file in the user's Activities
 * data directory, with a companion pedal-data JSON file named from the XML base name plus
 * _pedal_data.json. The detail file is found through the info's DetailFileName, which loading and
 * saving keep in step through the activity's FileName setter. AR trainings live apart, as
 * ar_activity_*.json files and a single device-info JSON in a local app-data Activities directory.
 * The collection's add and save hooks do nothing, so writing happens only through SaveActivity,
 * while removal deletes the XML and then its pedal file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using alroVel.Api;
using alroVel.IO;
using alroVel.User;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace alroVel.Activity
{
    public class dravivioActivityFileStorageManager : dravivioStorageManager<dravivioActivity>
    {
        private const string FileNameFormat = "activity_{0}.xml";
        private const string PedalDataSuffix = "_pedal_data.json";
        private const string ARFileNameFormat = "ar_activity_{0}.json";
        private const string ARDeviceInfoFileName = "ar_devinfo.json";

        /// <summary>
        /// One logger shared by every instance.
        /// </summary>
        private static log4net.ILog log = dravivioLogger.GetLogger( MethodBase.GetCurrentMethod() );

        private DirectoryInfo _dir;
        private DirectoryInfo arDir;
        private dravivioUser _user;

        public dravivioActivityFileStorageManager( dravivioUser user )
        {
            this._user = user;
            // Two per-user locations: the user data directory holds the XML activities, and the
            // local app-data directory holds the AR files.
            this._dir = dravivioApplicationBackend.CreateUserDataSubdir( user.Id, "Activities" );
            this.arDir = dravivioApplicationBackend.CreateUserAppDataLocalSubdir( user.Id, "Activities" );
        }

        public override void LoadPersistantStorage( dravivioCollectionNotificator<dravivioActivity> itemsList )
        {
            // The passed list becomes Items and is filled in place.
            this.Items = itemsList;
            foreach( var file in this._dir.GetFiles( string.Format( dravivioActivityFileStorageManager.FileNameFormat, "*" ) ) )
            {
                // A file that fails to load is logged and skipped, so one unreadable activity does
                // not stop the rest; a null load is skipped without logging.
                try
                {
                    var act = this.LoadActivity( file );

                    if( act == null )
                    {
                        continue;
                    }
                    itemsList.Add( act );
                }
                catch( Exception ex )
                {
                    dravivioActivityFileStorageManager.log.Error( "LoadPersistantStorage Activity", ex );
                }
            }

            // Base loading runs only after every readable file has been added.
            base.LoadPersistantStorage( itemsList );
        }

        /// <param name="info">
        /// Persistent object instead of detail activity.
        /// </param>
        [CanBeNull]
        public dravivioActivity LoadActivity( dravivioActivityInfo info )
        {
            // Returns null when the info has no DetailFileName, because loading never generates a
            // new file name.
            var file = this.GetActivityFile( info );
            if( file == null )
            {
                return null;
            }
            return this.LoadActivity( file );
        }

        [CanBeNull]
        private dravivioActivity LoadActivity( FileInfo file )
        {
            // A null result from the loader means nothing usable was read.
            var activity = dravivioFileLoader<dravivioActivity>.LoadFromFile( file );
            if( activity == null )
            {
                return null;
            }
            // Owner is write-once on the activity, so this assignment needs an activity that has
            // no owner yet.
            activity.Owner = this._user;
            // Setting FileName also writes DetailFileName into the activity's info.
            activity.FileName = file.Name;
            var pedalDataFile = this.GetPedalDataFile( file );
            // The pedal path is set whether or not that file exists; the import operation reads
            // from it whenever it is set.
            activity.PedalData.FilePath = pedalDataFile.FullName;
            return activity;
        }

        public void SaveActivity( dravivioActivity activity )
        {
            // create: true lets a new activity without a DetailFileName receive a freshly
            // generated activity_*.xml name.
            var file = this.GetActivityFile( activity.Info, create: true );
            // Assigned before saving so the info learns the file name, including a newly generated
            // one.
            activity.FileName = file.Name;
            dravivioFileLoader<dravivioActivity>.SaveToFile( file, activity );

            // Pedal data is written only when the XML file exists after the save.
            if( !File.Exists( file.FullName ) )
            {
                return;
            }
            var pedalData = activity.PedalData;
            var pedalDataFile = this.GetPedalDataFile( file );
            // GetJsonObject yields null when both legs are empty; the save call is made in either
            // case.
            dravivioFileLoader<dravivioActivityPedalData.JsonObject>.SaveJsonToFile( pedalDataFile, pedalData.GetJsonObject() );
            // FilePath is updated only for non-empty data; for empty data it keeps its previous
            // value.
            if( !pedalData.IsEmpty )
            {
                pedalData.FilePath = pedalDataFile.FullName;
            }
        }

        [CanBeNull]
        private FileInfo GetActivityFile( dravivioActivityInfo activity, bool create = false )
        {
            // Example: DetailFileName activity_4.xml maps to that name inside the Activities
            // directory; a null name returns null unless create is true, in which case a new name
            // is generated from the activity_{0}.xml pattern.
            var fileName = activity.DetailFileName;
            if( fileName == null )
            {
                if( !create )
                {
                    return null;
                }
            }
            else
            {
                return this._dir.CreateFileInfo( fileName );
            }

            return this._dir.GenerateNewFile( x => string.Format( dravivioActivityFileStorageManager.FileNameFormat, x ) );
        }

        [CanBeNull]
        private FileInfo GetPedalDataFile( [CanBeNull] FileInfo file )
        {
            if( file == null )
            {
                return null;
            }
            return new FileInfo( this.GetPedalDataPath( file.FullName ) );
        }

        private string GetPedalDataPath( [CanBeNull] string filePath )
        {
            if( filePath == null )
            {
                return null;
            }
            // Example: Activities/activity_4.xml gives Activities/activity_4_pedal_data.json,
            // because the extension is dropped before the suffix is appended.
            return Path.Combine( Path.GetDirectoryName( filePath ), Path.GetFileNameWithoutExtension( filePath ) )
                + dravivioActivityFileStorageManager.PedalDataSuffix;
        }

        /// <summary>
        /// Adding to the collection writes nothing; activity files are written only by
        /// SaveActivity.
        /// </summary>
        protected override void AddStoreItem( dravivioActivity activity )
        {
            // Do nothing.
        }

        public void RemoveActivityFile( dravivioActivity activity )
        {
            this.RemoveActivityFile( activity.Info );
        }

        public void RemoveActivityFile( dravivioActivityInfo activityInfo )
        {
            // Nothing is deleted when the info has no DetailFileName.
            var file = this.GetActivityFile( activityInfo );
            if( file == null )
            {
                return;
            }
            try
            {
                file.Delete();
            }
            catch( Exception ex )
            {
                // If the XML cannot be deleted, the method returns before touching the pedal file.
                dravivioActivityFileStorageManager.log.Error( "RemoveActivityFile activity.", ex );
                return;
            }
            this.RemovePedalDataFile( file );
        }

        protected override void RemoveStoreItem( dravivioActivity activity )
        {
            // Removing an activity from the managed collection deletes its files on disk.
            this.RemoveActivityFile( activity );
        }

        protected override void SaveStoreItem( dravivioActivity info )
        {
            // Do nothing.
        }

        public string GetARActivityFilePath( string suffix )
        {
            // Example: suffix 12 gives ar_activity_12.json inside the AR directory.
            return this.arDir.CreateFileName( string.Format( dravivioActivityFileStorageManager.ARFileNameFormat, suffix ) );
        }

        [CanBeNull]
        public dravivioActivity LoadActivityFromARTraining( string filePath )
        {
            // A missing or empty file returns null without attempting a parse.
            if( !new FileInfo( filePath ).FileNotEmpty() )
            {
                return null;
            }

            try
            {
                // The JSON root must be an object; any other root fails the cast and is handled
                // below.
                return dravivioActivityFactory.ParseActivityFromAR( (JObject) dravivioJsonConvertor.ParseJsonFromReaderFile( filePath ), this._user );
            }
            catch( Exception ex )
            {
                dravivioActivityFileStorageManager.log.Error( "LoadActivityFromARTraining error, file: " + filePath, ex );
                Exception baseException = ex.GetBaseException();
                // Only JSON or format errors at the root of the exception chain move the file
                // aside as an error backup; other failures leave it in place.
                if( baseException is Newtonsoft.Json.JsonException || baseException is FormatException )
                {
                    filePath.MoveErrorFileToBak();
                }

                return null;
            }
        }

        /// <returns> null when error or no data </returns>
        [CanBeNull]
        public dravivioArActivityDeviceInfo LoadARActivityDeviceInfo()
        {
            var filePath = this.arDir.CreateFileName( dravivioActivityFileStorageManager.ARDeviceInfoFileName );
            // Reads the single fixed device-info file in the AR directory.
            return dravivioFileLoader<dravivioArActivityDeviceInfo>.LoadJsonFromFile( filePath );
        }

        public void SaveARActivityDeviceInfo( dravivioArActivityDeviceInfo deviceInfo )
        {
            var filePath = this.arDir.CreateFileName( dravivioActivityFileStorageManager.ARDeviceInfoFileName );
            dravivioFileLoader<dravivioArActivityDeviceInfo>.SaveJsonToFile( filePath, deviceInfo );
        }

        /// <returns> Paths to files with synced AR trainings. </returns>
        public IEnumerable<string> GetAllARFiles()
        {
            // The iterator body runs only when the caller enumerates, so listing errors are logged
            // at that point rather than when the method is called.
            IEnumerable<FileInfo> files;
            try
            {
                // If listing fails, the failure is logged and the sequence ends empty.
                files = this.arDir.EnumerateFiles( string.Format( dravivioActivityFileStorageManager.ARFileNameFormat, "*" ) );
            }
            catch( Exception ex )
            {
                dravivioActivityFileStorageManager.log.Error( "GetAllARFiles error", ex );
                yield break;
            }

            foreach( var file in files )
            {
                // Empty files and pedal-data companions are skipped, since the ar_activity_*
                // pattern also matches names such as ar_activity_5_pedal_data.json.
                if( file.FileNotEmpty() && !file.FullName.EndsWith( dravivioActivityFileStorageManager.PedalDataSuffix ) )
                {
                    yield return file.FullName;
                }
            }
        }

        public void DeleteARTraining( string filePath )
        {
            // Removes the AR file and the pedal companion derived from the same path.
            filePath.DeleteFileSilently();
            this.GetPedalDataPath( filePath ).DeleteFileSilently();
        }

        private void RemovePedalDataFile( FileInfo activityFile )
        {
            var pedalDataFile = this.GetPedalDataFile( activityFile );
            pedalDataFile.DeleteFileSilently();
        }
    }
}
