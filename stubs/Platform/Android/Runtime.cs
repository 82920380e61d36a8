// Stand-in for Android's runtime bindings (Android.Runtime): the handle ownership that the Android
// runtime passes to MainApplication's constructor, and the [Register] name of a Java-visible class.
namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
    TransferLocalRef = 1,
    TransferGlobalRef = 2,
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
public sealed class RegisterAttribute : Attribute
{
    public RegisterAttribute(string name) => Name = name;

    public string Name { get; }
}
