/*
 * Keeps the synchronizable list of trainer types loaded from storage, adds mock types that bypass
 * the availability filter, and answers brand and per-brand queries over both. The constructor
 * works in a fixed order. It creates the list and registers it as the only sub-synchronized
 * object. A derived class then supplies _container in SetupContainers, storage fills the list, and
 * only after that are the mock types added.
 */
using alroVel.Device.Mock;
using alroVel.Synchronization;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.Trainer
{
    public abstract class dravivioTrainerManager : dravivioSynchronizationContainer
    {
        protected dravivioTrainerTypeList    _trainerTypeList;
        protected dravivioStorageManager<dravivioTrainerType>  _container;
        private List<dravivioTrainerType> _mockTrainerTypeList;

        private dravivioISynchronizable[] subSyncObjects;


        public dravivioTrainerManager()
        {
            _trainerTypeList = new    dravivioTrainerTypeList();
            subSyncObjects = new dravivioISynchronizable[] { _trainerTypeList };

            // This virtual call runs an override before the derived class's own constructor body,
            // so the override can rely only on state already set up. With the base no-op,
            // _container stays null and the next line fails.
            SetupContainers();
            _container.LoadPersistantStorage(_trainerTypeList);
            _mockTrainerTypeList = new List<dravivioTrainerType>(dravivioMockTrainerTypeFactory.CreateTrainerTypes());
        }

        public override dravivioISynchronizable[] SubSyncObjects => subSyncObjects;

        internal IEnumerable<dravivioTrainerType> AvailableTrainerTypes
        {
            get
            {
                return _trainerTypeList.Where(t => t.TrainerClass.IsAvailable);
            }
        }

        internal IEnumerable<dravivioTrainerType> AllAvailableTrainerTypes
        {
            get { return AvailableTrainerTypes.Concat(_mockTrainerTypeList); }
        }

        public dravivioTrainerBrand[] GetBrands()
        {
            var list = new List<dravivioTrainerBrand>();

            // GroupBy keeps brands in order of first appearance. A brand is featured when any of
            // its types is. For example, X (not featured), Y, X (featured) gives [X featured, Y
            // not featured].
            var brands = AllAvailableTrainerTypes.GroupBy(t => t.Brand)
                                    .Select(g => g.First().Brand).ToArray();

            for (int i = 0; i < brands.Length; ++i)
            {
                var n = brands[i];
                list.Add(new dravivioTrainerBrand(n, AllAvailableTrainerTypes.Any(b => ( b.Brand == n && b.Featured))));
            }
            return list.ToArray();
        }

        public dravivioTrainerType[] GetTrainerTypesByBrand(string brand)
        {
            return AllAvailableTrainerTypes.Where(t => t.Brand == brand).ToArray();
        }
        

        public override void Save()
        {
            _trainerTypeList.SaveWithoutSynchronization();
            base.Save();
        }

        protected virtual void SetupContainers() { }
    }
}
