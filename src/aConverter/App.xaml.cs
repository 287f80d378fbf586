using System.Windows;

namespace aConverter
{
    public partial class App : Application
    {
    }
}
