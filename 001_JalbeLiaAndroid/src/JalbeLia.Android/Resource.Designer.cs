#pragma warning disable 1591

namespace JalbeLia.Android {
	
	
	/// <summary>
	/// Fake class to map from Microsoft.Android.Resource.Designer.ResourceConstant
	/// </summary>
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant {
		
		public Resource() {
		}
	}
}
#pragma warning restore 1591
