// Stand-in for the _Microsoft.Android.Resource.Designer assembly that the .NET for Android build generates: the base of a library's Resource class (the app's ResourceConstant, holding its ids, belongs to the app).
namespace _Microsoft.Android.Resource.Designer
{
    public class Resource
    {
    }
}
