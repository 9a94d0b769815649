/*
 * Uploads an activity to /workout/import as a POST and returns the process id the server sends
 * back. SetUpParameters builds the request: fixed format flags, the local UTC offset in whole
 * hours, and the workout converted to a TrainingRecord and sent as gzip-compressed Base64 XML.
 * Optional pedal data and statistics follow. Pedal data prefers the saved JSON file and falls back
 * to encoding the in-memory packets. An empty process id in the response throws.
 */
using System;
using System.Net.Http;
using alroVel.Activity.OldModel;
using alroVel.Api;
using alroVel.IO;
using alroVel.User;
using Newtonsoft.Json.Linq;

namespace alroVel.Activity
{
    public class dravivioApiOperationImportActivity : dravivioApiOperation<string>
    {
        private dravivioActivity _activity;

        public dravivioApiOperationImportActivity( dravivioUser loggedUser, dravivioActivity activity ) : base( loggedUser )
        {
            this._activity = activity;
        }

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override string MethodUri => "/workout/import";

        protected override void SetUpParameters()
        {
            this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "ftype", "native" ) );
            this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "compressed", "1" ) );

            TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now );
            // Whole hours only, minutes are dropped: +5:30 gives 5 and -3:30 gives -3.
            int hoursOffset = utcOffset.Days * 24 + utcOffset.Hours;
            this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "hoursoffset", hoursOffset.ToString() ) );

            string fileParameter = this.CreateFileParameter();
            this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "file", fileParameter ) );

            string pedalData = this.CreatePedalDataParameter();
            // Null or empty pedal data leaves the parameter out.
            if( !string.IsNullOrEmpty( pedalData ) )
            {
                this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "pedal_data", pedalData ) );
            }

            string statistics = this.CreateActivityStatisticsParameter();
            if( !string.IsNullOrEmpty( statistics ) )
            {
                this.parameters.Add( new dravivioApiOAuthBase.QueryParameter( "statisticdata", statistics ) );
            }
        }

        protected override string ParseResult( JToken json )
        {
            string processId = dravivioJsonConvertor.GetString( json, null, null );
            if( string.IsNullOrEmpty( processId ) )
            {
                // A missing or empty id counts as a failed import.
                throw new InvalidOperationException( "no processid returned" );
            }
            return processId;
        }

        public override bool IsErrorIgnored()
        {
            // 4030 is checked before the base rules and is always ignored.
            if( this.ErrorCode == 4030 )
            {
                return true;
            }
            return base.IsErrorIgnored();
        }

        private string CreateFileParameter()
        {
            TrainingRecord record = TrainingRecord.fromDravivioActivity( this._activity );
            return dravivioEncoder.ToBase64GzipString( s => record.ToXmlStream( s ) );
        }

        private string CreatePedalDataParameter()
        {
            dravivioActivityPedalData pedalData = this._activity.PedalData;
            string content = null;
            string filePath = pedalData.FilePath;
            if( filePath != null )
            {
                content = dravivioFileLoader.LoadFileAsString( filePath );
            }

            // File content is used when it was read; with no content and no packets the result is
            // null, so the parameter is left out.
            if( content != null || pedalData.IsEmpty )
            {
                return content;
            }

            // Reached only when packets are in memory but no file content was read; the JSON is
            // rebuilt from memory and the event is logged as an error.
            dravivioLogger.GetLogger( this ).Error( "Generating PedalData JSON instead of reading from file." );
            return pedalData.GetJsonString();
        }

        private string CreateActivityStatisticsParameter()
        {
            // No statistics means no statisticdata parameter.
            if( this._activity.ActivityStatistic == null )
            {
                return null;
            }
            return JsonHelper.SaveJsonToString( this._activity.ActivityStatistic );
        }
    }
}
