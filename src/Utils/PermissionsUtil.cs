using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace Kulturjakten_Projekt.Utils
{
    public static class PermissionsUtil
    {
        // Asks the user for the permission when it is not granted yet
        public static async Task CheckPermissions(Permission permission)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(permission);
            }
        }
    }
}
