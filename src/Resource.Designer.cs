#pragma warning disable 1591

namespace Lormera
{
	/// <summary>
	/// Helper class that was formerly used in Xamarin.Forms to provide resource IDs.<br/>
	/// This resource ID class is for the native Android project.<br/>
	/// This file will be automatically updated when resources like AXML and layout files are added to the application.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
