	
namespace NativeCode 
{
	/// <summary>
	/// Strings
	/// </summary>
	internal class Win32Strings
	{
	}
}
