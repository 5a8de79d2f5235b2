using SharpAccessory.Resources;

namespace BriraRa.VMScanConnect.Resources
{
	/// <summary>
	/// List all provided <see cref="string"/> resource by the BriraRa.VMScanConnect
	/// </summary>
	internal enum InternalResource
	{
		[EmbeddedResource("English.txt")]
		English,

		[EmbeddedResource("German.txt")]
		German,

		[EmbeddedResource("NewVirtualSlideMessage.xml")]
		NewVirtualSlideMessage,
	}
}
