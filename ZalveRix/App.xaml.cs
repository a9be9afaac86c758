using System.Windows;

namespace ZalveRix
{
    public partial class App : Application
    {
    }
}
