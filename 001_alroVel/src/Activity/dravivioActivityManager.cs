/*
 * Keeps a user's activities in step between local detail files, a list of activity summaries
 * (infos) and the server. Subclasses first create the storage containers in SetupContainers. The
 * constructor then loads the infos and reconciles them with the files on disk. It drops infos that
 * are invalid or locally created but unloadable, and tracks as managed every activity not in
 * Finished or Error state. Managed activities are subscribed to, so their state changes and saves
 * flow back into the infos and files. Downloads, deletions and sponsorship lookups go through API
 * operations. Recovered AR training files are imported at the end of construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using log4net;

using alroVel.Synchronization;
using alroVel.Device;
using alroVel.Training;
using alroVel.User;
using alroVel.Activity;
using alroVel.Api;
using alroVel.Activity.Statistic;
using alroVel.Activity.Sponsorship;

namespace alroVel.Activity
{
  public abstract class dravivioActivityManager : dravivioSynchronizationContainer
  {

    #region Datatypes

    public delegate void dravivioActivityManagerAction( dravivioActivityManager manager );

    #endregion

    #region Members

    /// <summary>
    /// The constructor uses this field and storageInfo right after SetupContainers, so both must be
    /// set by then.
    /// </summary>
    protected dravivioActivityFileStorageManager _storage;

    protected dravivioStorageManager< dravivioActivityInfo > storageInfo; 
    /// <summary>
    /// During construction this holds activities loaded from storage, only for reconciliation, and
    /// is then cleared. Afterwards it holds activities created or imported here, and its add and
    /// remove notifications raise ActivityAdded and ActivityRemoved.
    /// </summary>
    private dravivioCollectionNotificator<dravivioActivity> _activities = new dravivioCollectionNotificator<dravivioActivity>();
    /// <summary>
    /// Activities not yet Finished or Error. They are exposed as SubSyncObjects and are preferred
    /// over disk copies by GetLocalActivity.
    /// </summary>
    private dravivioCollectionNotificator<dravivioActivity> _managedActivities = new dravivioCollectionNotificator<dravivioActivity>();
    private dravivioSynchronizableCollection<dravivioActivityInfo> activityInfos;
    private dravivioUser _owner;

    private dravivioWeakEvent<EventHandler> _ActivityAdded;
    private dravivioWeakEvent<EventHandler> _ActivityRemoved;

    #endregion

    /// <summary>
    /// Called from the base constructor, so an override runs before the subclass constructor body
    /// and cannot rely on fields that body sets.
    /// </summary>
    protected abstract void SetupContainers();

    #region Events

    public event EventHandler ActivityAdded
    {
      add { _ActivityAdded += value; }
      remove { _ActivityAdded -= value; }
    }

    public event EventHandler ActivityRemoved
    {
      add { _ActivityRemoved += value; }
      remove { _ActivityRemoved -= value; }
    }

    #endregion

    #region Properties

    public dravivioSynchronizableCollection<dravivioActivityInfo> ActivityInfos
    {
      get
      {
        return activityInfos;
      }
    }

    public bool HasActivities
    {
      get
      {
        return activityInfos.Count > 0;
      }
    }

    public override dravivioISynchronizable[] SubSyncObjects
    {
      get
      {
        // Array covariance lets the activity array be returned as synchronizable objects.
        dravivioISynchronizable[] syncObjects = ManagedActivities;
        return syncObjects;
      }
    }


    private dravivioActivity[] ManagedActivities
    {
      get
      {
        return _managedActivities.ToArray();
      }
    }

    public dravivioUser User
    {
      get
      {
        return _owner;
      }
    }

    #endregion


    public dravivioActivityManager( dravivioUser owner )
    {
      _owner = owner;
      _managedActivities.IsNotifying = false;
      
      dravivioActivityInfoSynchronizer synchronizer = new dravivioActivityInfoSynchronizer();
      // Infos removed by synchronization also have their detail files deleted.
      synchronizer.ActivitiesRemoved += InfoSynchronizer_ActivitiesRemoved;
      activityInfos = new dravivioActivityInfoList( User, synchronizer );
      activityInfos.SynchronizationFinished += ActivityInfos_SynchronizationFinished;

      SetupContainers();
      storageInfo.LoadPersistantStorage( activityInfos );

      // Runs before the loop, so activity files missing from the info list already have infos when
      // the loop walks them.
      CheckLocalActivities();

      // Iterates over a ToList snapshot because the loop removes infos from activityInfos.
      foreach( dravivioActivityInfo info in activityInfos.ToList() )
      {
        dravivioActivity activity = GetLocalActivity( info );

        if( activity == null )
        {
          // An unloadable activity that was created locally cannot be recovered, so its info goes.
          // Other infos stay but lose their file name, which makes GetOrLoadActivity download
          // them.
          if( info.CreatedLocally )
          {
            // remove because we are not able to load it
            activityInfos.Remove( info );
          }
          info.DetailFileName = null;
        }
        else
        {
          activity.SetAndUpdateInfo( info );
          // Activities without a training type, or shorter than the minimum, are deleted together
          // with their info and file.
          if( info.TrainingType == dravivioTrainingType.Unspecify || info.IsDurationBellowMin() )
          {
            activityInfos.Remove( info );
            DeleteActivityLocal( activity );
          }
          else
          {
            // An activity still Active at load has its duration computed and is queued for import.
            if( activity.State == dravivioActivityState.Active )
            {
              activity.ComputeDurationPrecise();
              activity.State = dravivioActivityState.Import;
            }

            // skipCheck avoids the Info scan, because each info is visited once here.
            if( IsActivityStateManaged( activity.State ) )
              AddToManaged( activity, true );
          }
        }
      }

      // Subscribed only after loading, so the reconciliation above raises no ActivityAdded or
      // ActivityRemoved events.
      _activities.ItemAdded += ActivityInfos_ItemAdded;
      _activities.ItemRemoved += ActivityInfos_ItemRemoved;

      // Runs last, so recovered AR activities raise ActivityAdded.
      ImportAllTrainings();
    }

    private void InfoSynchronizer_ActivitiesRemoved(object sender, List<dravivioActivityInfo> infos)
    {
      foreach( dravivioActivityInfo info in infos )
      {
        _storage.RemoveActivityFile( info );
      }
    }

    /// <summary>
    /// The info list is saved locally only after a successful synchronization, without starting
    /// another one.
    /// </summary>
    private void ActivityInfos_SynchronizationFinished( dravivioISynchronizable syncObject, bool success )
    {
      if( ! success )
        return;


      ActivityInfos.SaveWithoutSynchronization();
    }

    #region Interface

    public bool HasActivity( dravivioActivity activity )
    {
      return _activities.Contains( activity );
    }

    /// <summary>
    /// Local deletion happens first, so if the server call throws, the activity is already gone
    /// locally. Only activities not created locally are deleted on the server.
    /// </summary>
    public async Task DeleteActivity( dravivioActivity activity )
    {
      DeleteActivityLocal( activity );
      if( !activity.CreatedLocaly )
        await DeleteActivityOnServer( activity.Id );
    }

    public void DeleteActivityLocal( dravivioActivity activity )
    {
      _activities.Remove( activity );
      ActivityInfos.Remove( activity.Info );

      ActivityInfos.Save();

      _storage.RemoveActivityFile( activity );

      RemoveFromManaged( activity );
    }

    private async Task DeleteActivityOnServer( int id )
    {
      dravivioApiOperationDeleteActivity op = new dravivioApiOperationDeleteActivity( User, id );
      await op.Start();
      // Turns a failed API result into an exception for the awaiting caller.
      op.ThrowExceptionIfError();
    }

    #endregion

    private void ActivityInfos_ItemRemoved(object sender, EventArgs e)
    {
      CallEvent( _ActivityRemoved, sender );
    }

    private void ActivityInfos_ItemAdded(object sender, EventArgs e)
    {
      CallEvent( _ActivityAdded, sender );
    }

    /// <summary>
    /// Prefers the managed or stored copy and rebinds it to this info. Otherwise it downloads by
    /// Id, links the result to the info and the owner, and saves it so the next call finds it
    /// locally. Returns null when the download yields nothing.
    /// </summary>
    public async Task<dravivioActivity> GetOrLoadActivity( dravivioActivityInfo info )
    {
      dravivioActivity activity = null;
      if( info.DetailFileName != null )
        activity = GetLocalActivity( info );
      if( activity != null )
      {
        activity.Info = info;
        return activity;
      }

      activity = await DownloadActivity( info.Id );
      if( activity == null )
        return null;

      activity.SetAndUpdateInfo( info );
      activity.Owner = User;
      SaveActivity( activity );
      return activity;
    }

    public string GetARActivityFilePath(string suffix)
    {
      return _storage.GetARActivityFilePath( suffix );
    }

    /// <summary>
    /// A file that fails to load is left in place and null is returned. Otherwise device info
    /// supplies the trainer type and statistic, and for race records OldFormula is the inverse of
    /// CurrentFormula. The AR file is deleted only after the activity is saved.
    /// </summary>
    public dravivioActivity LoadARTraining( string filePath, dravivioArActivityDeviceInfo deviceInfo )
    {
      dravivioActivity activity = _storage.LoadActivityFromARTraining( filePath );
      if( activity == null )
        return null;

      if( deviceInfo != null )
      {
        activity.DeviceType = deviceInfo.TrainerType;
        if( activity.RaceRecord )
          activity.OldFormula = !deviceInfo.CurrentFormula;
        activity.ActivityStatistic = deviceInfo.Statistic;
      }
      else
        log.Error( "No device info for AR activity: " + filePath );

      _activities.Add( activity );
      AddToManaged(activity, true);

      SaveActivity( activity );
      _storage.DeleteARTraining( filePath );

      return activity;
    }

    public void ImportAllTrainings()
    {
      // Device info is read once and applied to every AR file found.
      dravivioArActivityDeviceInfo deviceInfo = _storage.LoadARActivityDeviceInfo();
      foreach( var filePath in _storage.GetAllARFiles() )
      {
        log.Warn(string.Format("Recovery import of AR activity: {0}", filePath));
        LoadARTraining( filePath, deviceInfo );
      }
    }

    public void SaveARActivityDeviceInfo( dravivioArActivityDeviceInfo deviceInfo )
    {
      Preconditions.CheckArgumentNotNull( deviceInfo, "deviceInfo" );

      _storage.SaveARActivityDeviceInfo( deviceInfo );
    }

    public async Task<dravivioActivity> DownloadVirtualPartnerActivity( int actityId )
    {
      dravivioApiOperationGetActivity op = new dravivioApiOperationGetActivity( User, actityId, true );
      await op.Start();
      return op.Result;
    }

    private dravivioActivity GetLocalActivity( dravivioActivityInfo info )
    {
      // A managed instance is returned before reading disk, so callers share the same object.
      // Matching uses == on Info.
      dravivioActivity managed = ManagedActivities.FirstOrDefault( x => x.Info == info );
      if( managed != null )
        return managed;

      if( info.DetailFileName == null )
      {
        return null;
      }

      return _storage.LoadActivity( info );
    }

    private void SaveActivity( dravivioActivity activity )
    {
      // Refreshes the summary from the activity, adds it to the list if new, writes the detail
      // file, then saves the list without starting a sync.
      activity.Info.UpdateFromActivity( activity );
      if( ! ActivityInfos.Contains( activity.Info ) )
        ActivityInfos.Add( activity.Info );

      _storage.SaveActivity( activity );

      ActivityInfos.SaveWithoutSynchronization();
    }

    public dravivioActivity CreateNewActivity()
    {
      dravivioActivity activity = new dravivioActivity( _owner );
      _activities.Add( activity );

      AddToManaged( activity, true );

      return activity;
    }

    public void ImportActivity(dravivioActivity activity)
    {
      activity.State = dravivioActivityState.Import;
      activity.Save();
      activity.ForceSynchronize();
    }

    private static bool IsActivityStateManaged( dravivioActivityState state )
    {
      // Finished and Error end management; any other state keeps an activity managed.
      return state != dravivioActivityState.Finished &&
             state != dravivioActivityState.Error;
    }

    private async Task<dravivioActivity> DownloadActivity( int activityId )
    {
      dravivioApiOperationGetActivity opGet = new dravivioApiOperationGetActivity( User, activityId, false );
      await opGet.Start();
      return opGet.Result;
    }

    private void SubscribeActivity( dravivioActivity activity )
    {
      // Removing the handlers first keeps them from being attached twice when an activity is added
      // again.
      activity.onSave -= ManagedActivity_onSave;
      activity.PropertyChanged -= ManagedActivity_PropertyChanged;

      activity.onSave += ManagedActivity_onSave;
      activity.PropertyChanged += ManagedActivity_PropertyChanged;
    }

    private void AddToManaged(dravivioActivity activity, bool skipCheck = false)
    {

      // Locks the collection itself, as RemoveFromManaged does.
      lock( _managedActivities )
      {
        if( ! skipCheck )
        {
          // Without skipCheck, an activity whose Info already matches a managed entry is ignored.
          if( _managedActivities.Exists( a => a.Info == activity.Info ) )
            return;
        }

        if( activity.Owner == null )
          activity.Owner = _owner;

        SubscribeActivity( activity );
        _managedActivities.Add( activity );
      }
    }

    private void RemoveFromManaged( dravivioActivity activity )
    {
      lock( _managedActivities )
      {
        _managedActivities.Remove( activity );
      }
    }

    private void AddOrRemoveManaged(dravivioActivity activity)
    {
      if( IsActivityStateManaged( activity.State ) )
        AddToManaged(activity);
      else
        RemoveFromManaged(activity);
    }

    private void ManagedActivity_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only State changes move an activity into or out of the managed set.
      if( e.PropertyName != "State" )
        return;

      dravivioActivity activity = (dravivioActivity)sender;
      AddOrRemoveManaged( activity );
    }

    private void ManagedActivity_onSave(dravivioIStorable storageObject)
    {
      dravivioActivity activity = (dravivioActivity)storageObject;
      // Unfinished activities are saved normally.
      if( activity.State != dravivioActivityState.Finished )
      {
        SaveActivity( activity );
        return;
      }

      // A Finished activity keeps only its summary. The detail file is removed and DetailFileName
      // cleared, so GetOrLoadActivity will download it later.
      activity.Info.UpdateFromActivity( activity );
      _storage.RemoveActivityFile(activity);
      activity.Info.DetailFileName = null;

      // The list is saved only while the info is still in it.
      if( activityInfos.Contains( activity.Info ) )
        ActivityInfos.Save();
    }

    public async Task<dravivioSponsorship> GetSponsorship( dravivioTrainingType type, int activityId )
    {
      dravivioApiOperationGetSponsorship op = new dravivioApiOperationGetSponsorship( User, type, activityId );
      await op.Start();
      return op.Result;
    }

    private void CheckLocalActivities()
    {
      //check DB activities against filestorage
      _storage.LoadPersistantStorage( _activities );
      if( _activities.Count < 0 )
        return;

      // The as cast requires storageInfo to be a dravivioActivityInfoFileStorageManager; any other
      // type makes this line throw NullReferenceException.
      bool newFile = (storageInfo as dravivioActivityInfoFileStorageManager).ActivitiesFileCreated;

      foreach( var activity in _activities )
      {
        if(activity.CreatedLocaly && !IsActivityStateManaged( activity.State ) )
        {
          log.Warn(string.Format("Not managed, local activity, file: {0}, start: {1}", activity.FileName, activity.StartTime));
        }

        // When the info file was just created, stored activities that were not created locally are
        // removed. Any other activity whose file name no info references gets an info built from
        // its contents.
        if( newFile && ! activity.CreatedLocaly )
        {
          _storage.RemoveActivityFile( activity );
        }
        else if( activityInfos.Any( i => i.DetailFileName == activity.FileName ) == false )
        {
          // activity exist not include in infos list
          // so add it
          activity.Info.UpdateFromActivity( activity );
          activityInfos.Add( activity.Info );
        }
      }

      // _activities served only this comparison. The constructor loop loads each activity again
      // from its info.
      _activities.Clear();
    }

    #region Logging

    private static ILog log = dravivioLogger.GetLogger( MethodBase.GetCurrentMethod() );

    #endregion
  }

}
