namespace WelbeBex.Xplat.UI.Droid {
    public class Resource : global::_Microsoft.Android.Resource.Designer.Resource
    {
    }
}
