using System.Windows;

namespace EvriNia
{
    public partial class App : Application
    {
    }
}
