/*
 * Drives an activity's upload as a two-step server exchange. In Import state it starts an import
 * operation, and the process id that operation returns moves the activity to Importing and starts
 * an async-state poll. That poll either resets the activity to Import, marks it Finished with a
 * server id, records an error, or leaves it Importing for the next poll. SynchronizationRunning is
 * true while either operation is held. Synchronize throttles the work: after ten successful polls
 * it pauses for 1200 seconds.
 */
using alroVel.Api;
using alroVel.Synchronization;
using alroVel.User;
using System;

namespace alroVel.Activity
{
  public class dravivioActivitySynchronizer : dravivioSynchronizer
  {
    public dravivioActivitySynchronizer( dravivioActivity activity )
      : base( activity )
    {
      this.activity = activity;
    }

    /// <summary>
    /// A forced sync clears the throttle, so work can start at once.
    /// </summary>
    public override void PrepeareForceSync()
    {
      base.PrepeareForceSync();

      periodCount = 0;
      lastPeriodStart = DateTime.MinValue;
    }

    /// <summary>
    /// Detaches the finish handlers and drops both operations, which makes SynchronizationRunning
    /// false.
    /// </summary>
    protected override void DeallocOperations()
    {
      if( opImport != null )
      {
        opImport.onFinish -= opImport_onFinish;
        opImport = null;
      }

      if( opAsyncState != null )
      {
        opAsyncState.onFinish -= opAsyncState_onFinish;
        opAsyncState = null;
      }
    }

    public override bool SynchronizationRunning
    {
      get
      {
        return opImport != null || opAsyncState != null;
      }
    }

    void opImport_onFinish( dravivioApiOperation op )
    {
      if( !op.Success )
      {
        SynchronizationFail();
        return;
      }

      // The process id is saved with the Importing state, so a later Synchronize in that state
      // polls with it.
      activity.ApiProcessId = opImport.Result;
      activity.State = dravivioActivityState.Importing;
      activity.SaveWithoutSynchronization();

      opAsyncState = new dravivioApiOperationGetAsyncState( activity.Owner, activity.ApiProcessId );
      opAsyncState.onFinish += opAsyncState_onFinish;
      opAsyncState.Start();
    }

    void opAsyncState_onFinish( dravivioApiOperation op )
    {
      if( !op.Success )
      {
        SynchronizationFail();
        return;
      }

      dravivioAsyncStateData data = opAsyncState.Result;
      // With no state data the activity returns to Import, and the next Synchronize starts a fresh
      // import.
      if( data == null )
      {
        activity.State = dravivioActivityState.Import;
        activity.ApiProcessId = null;
      }
      else if( data.Completed )
      {
        if( data.State == dravivioApiAsyncState.Succeeded )
        {
          activity.State = dravivioActivityState.Finished;

          try
          {
            // -1 marks a missing workoutid. The throw is caught below, so a bad result is only
            // logged and the activity stays Finished with its old id.
            int id = dravivioJsonConvertor.GetInt( data.Result, "workoutid", -1 );
            if( id < 0 )
              throw new dravivioApiException( "dravivioApiAsyncState not returned id for activity." );
            activity.ReplaceId( id );
          }
          catch( Exception ex )
          {
            dravivioLogger.GetLogger( this ).Error( "dravivioApiAsyncState error parsing activity id. UserId:" + activity.UserId + ", StartTime:" + activity.StartTime + ", Result:" + data.Result, ex );
          }
        }
        else
        {
          // A completed job in any state other than Succeeded becomes Error, carrying the server's
          // detail text.
          activity.State = dravivioActivityState.Error;
          activity.Error = new dravivioError( data.StateDetail, null, null );
        }
      }

      activity.SaveWithoutSynchronization();
      // Counts only polls that got this far, since failures return earlier. A poll that is not yet
      // completed keeps Importing and still counts.
      periodCount++;
      SynchronizationSucceed();
    }

    public override bool Synchronize()
    {
      if( ! base.Synchronize() )
        return false;

      // The tenth poll starts a pause. The counter resets, the 1200-second wait begins now, and
      // this call starts nothing.
      if( periodCount >= 10 )
      {
        periodCount = 0;
        lastPeriodStart = DateTime.Now;
        return false;
      }

      // lastPeriodStart starts at DateTime.MinValue, so no wait applies before the first pause.
      if( DateTime.Now.Subtract( lastPeriodStart ).TotalSeconds < 1200 )
      {
        return false;
      }

      if( activity.State == dravivioActivityState.Import )
      {
        opImport = new dravivioApiOperationImportActivity( activity.Owner, activity );
        opImport.onFinish += opImport_onFinish;
        opImport.Start();
      }
      else if( activity.State == dravivioActivityState.Importing )
      {
        opAsyncState = new dravivioApiOperationGetAsyncState( activity.Owner, activity.ApiProcessId );
        opAsyncState.onFinish += opAsyncState_onFinish;
        opAsyncState.Start();
      }

      // Returns true even when the state is neither Import nor Importing and no operation starts.
      return true;
    }

    private dravivioActivity activity;
    private dravivioApiOperationImportActivity opImport;
    private dravivioApiOperationGetAsyncState opAsyncState;

    private int periodCount;
    private DateTime lastPeriodStart = DateTime.MinValue;
  }
}
