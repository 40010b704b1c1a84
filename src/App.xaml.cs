using System.Windows;

namespace ThaiTripCountdown;

public partial class App : Application
{
}
