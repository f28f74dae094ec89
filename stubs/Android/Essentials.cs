// Stand-in of Xamarin.Essentials (the served package throws on net10.0): platform hooks and a
// location permission that, as on Android, is Denied until the user grants it on request; the
// user grants it unless the phone stand-in refuses it.
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
    }

    public static class Permissions
    {
        /// <summary>True when the user refuses every permission (set by the phone stand-in).</summary>
        public static bool Refused { get; set; }

        /// <summary>True once the user has granted the permission; false on a first run.</summary>
        public static bool Granted { get; set; }

        public abstract class BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Answer();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            Granted = !Refused;
            return Answer();
        }

        static Task<PermissionStatus> Answer() => Task.FromResult(Granted ? PermissionStatus.Granted : PermissionStatus.Denied);
    }
}
