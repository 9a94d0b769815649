/*
 * Builds the single AutoMapper mapper used to copy between user and bike models and their view
 * models, either directly or on a thread-pool task. Mapper stays null until Configure finishes, so
 * callers of ConfigureAsync must await it before mapping.
 */
using System.Threading.Tasks;
using AutoMapper;
using AutoMapper.Configuration;
using alroVel;
using alroVel.User.Bike;
using alroVel.User;
using EvriNia.Login;
using EvriNia.Settings;
using EvriNia.Settings.Bike;

namespace EvriNia.Container
{
    static class AutoMapperConfig
    {
        internal static IMapper Mapper { get; private set; }

        internal static Task ConfigureAsync()
        {
            return Task.Run(() => Configure());
        }

	    internal static void Configure()
	    {
	        var cfg = new MapperConfigurationExpression();

	        cfg.CreateMap<dravivioUser, UsersOnMachineItem>();

	        // ReverseMap also registers the mapping from dravivioUser to UserAccountViewModel, so
	        // both directions work.
	        cfg.CreateMap<UserAccountViewModel, dravivioUser>().ReverseMap();
            
            cfg.CreateMap<dravivioBike, BikeEditViewModel>().ReverseMap();

	        Mapper = new MapperConfiguration(cfg).CreateMapper();
	    }
	}
}
