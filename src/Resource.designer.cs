namespace TidSozluk {
    /// <summary>
    /// Represents an Android design-time resource.
    /// </summary>
    public partial class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
    }
}
