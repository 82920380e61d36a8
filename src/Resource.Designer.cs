#pragma warning disable 1591

namespace solver.mandi.app.ui {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks"," version=\"14.0.0.0\"")]
    public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
        
        public Resource() {
        }
    }
}
#pragma warning restore 1591
