/*
 * Returns a one-element array describing the simulated trainer, with brand "other" and the mock
 * trainer class.
 */
using alroVel.Device.Trainer;

namespace alroVel.Device.Mock
{
    public static class dravivioMockTrainerTypeFactory
    {
        /// <summary>
        /// The trainer simulator, offered with the trainers of the catalogue.
        /// </summary>
        public static dravivioTrainerType[] CreateTrainerTypes()
        {
            return new[]
            {
                new dravivioTrainerType
                {
                    // Each call builds a new array, but its single entry always carries the same
                    // fixed mock id.
                    Id = dravivioTrainerType.ID_MOCK,
                    Name = "Trainer Simulator",
                    Brand = dravivioTrainerType.BRAND_OTHER,
                    TrainerClass = dravivioTrainerTypeClass.MOCK
                }
            };
        }
    }
}
