// Stand-in for the resource ids that Android's build generates (_Microsoft.Android.Resource.Designer):
// the app's Resource class derives from ResourceConstant and reaches the launcher icon as Resource.Mipmap.appicon.
namespace _Microsoft.Android.Resource.Designer;

public class ResourceConstant
{
    public class Mipmap
    {
        public const int appicon = 0x7f0d0000;
    }
}
