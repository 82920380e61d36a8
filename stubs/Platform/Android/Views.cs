// Stand-in for Android's Android.Views: the soft-input mode that MainActivity's [Activity] names.
namespace Android.Views;

[Flags]
public enum SoftInput
{
    AdjustResize = 0x10,
}
