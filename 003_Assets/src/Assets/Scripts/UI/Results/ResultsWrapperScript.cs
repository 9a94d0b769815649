/*
 * Picks which results dialog is active once the training controller is initialized: the route
 * results dialog for normal rides, or the online race dialog for online races. The choice is made
 * once, on the first frame after initialization. Destroy forwards to both dialogs whether or not
 * each is enabled.
 */
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.UI.Popups;
using Assets.Scripts.Volume;
using AssetPackage;
using UnityEngine;
using VTFW.Utils;

namespace Assets.Scripts.UI.Results
{
    public class ResultsWrapperScript : MonoBehaviour
    {
        public RouteTrainingController trainingController;

        bool set;

        void Start()
        {
            set = false;
        }

        void Update()
        {
            if (!set)
            {
                if (trainingController.Initialized)
                {
                    GetComponent<RouteResultsDialogScript>().enabled = !trainingController.OnlineRace;
                    GetComponent<OnlineRaceResultsDialogScript>().enabled = trainingController.OnlineRace;
                    set = true;
                }
            }
        }

        public void Destroy()
        {
            GetComponent<RouteResultsDialogScript>().Destroy();
            GetComponent<OnlineRaceResultsDialogScript>().Destroy();
        }
    }
}
