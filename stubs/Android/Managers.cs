// Stand-in for the Android platform API (there is no Android workload on this machine). It is
// used so that Platform.android.cs builds and runs here. These system services have no members
// here; a caller can put instances in Context.SystemServices.

namespace Android.Hardware
{
    public class SensorManager
    {
    }
}

namespace Android.Hardware.Camera2
{
    public class CameraManager
    {
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
    }
}

namespace Android.Net
{
    public class ConnectivityManager
    {
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager
    {
    }
}

namespace Android.Bluetooth
{
    public class BluetoothManager
    {
    }
}
