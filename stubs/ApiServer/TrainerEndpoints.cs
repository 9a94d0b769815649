// Stands in for the Sydenor API server's trainer catalogue: utility/trainers lists the "trainers" collection
// (items: id, name, brand, trainerclass, resistancelevel, featured, powercurve, parameters).
namespace ApiServer
{
    public static class TrainerEndpoints
    {
        public static void Map(ApiServer server)
        {
            var store = server.Store;

            server.Map("GET", "utility/trainers", r => store["trainers"], ApiServer.Auth.Consumer);
        }
    }
}
