// Stand-in for the class that the Android build generates as the base of src/Resource.designer.cs.
namespace _Microsoft.Android.Resource.Designer;

public abstract class ResourceConstant
{
}
