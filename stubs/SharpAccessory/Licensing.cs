// Stand-in for SharpAccessory's licence client and the CognitionMaster Professional Suite's plugin base.
// The licence stand-in always refuses: no file, setting, date or call makes it pass.
using System;
using SharpAccessory.GenericBusinessClient.Plugging;

namespace SharpAccessory.Licensing.Client
{
	public class NotLicensedException : Exception
	{
		public NotLicensedException(string product)
			: base(product + " is not licensed.")
		{
		}
	}

	/// <summary>Usage reporting of the licence server; the host stand-in registers none.</summary>
	public abstract class ProductVerification : Plugin
	{
		public abstract void ReportAction(int productId);
	}
}

namespace SharpAccessory.CognitionMaster.Professional.Suite
{
	using SharpAccessory.Licensing.Client;

	public abstract class ProfessionalPlugin : Plugin
	{
		protected abstract int GetProductId();

		protected abstract string GetProductName();

		protected abstract string GetLicenseFilename();

		protected void DecrementVolume()
		{
			throw new NotLicensedException(GetProductName());
		}

		protected int GetLicenseVolume()
		{
			throw new NotLicensedException(GetProductName());
		}

		protected void ShowVolume()
		{
			ShowPlugin("ProductActivation", GetProductName());
		}
	}
}
