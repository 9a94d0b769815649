using System.Windows;

namespace EvriNia
{
    public partial class App : Application
    {
        public App()
        {
            // the bootstrapper hooks itself to the application's start and exit
            new AppBootstrapper();
        }
    }
}
