// Stand-in for the maker's C1.Win licence provider, which cannot be had. It finds no key and
// refuses every request, so LicenseManager.Validate throws LicenseException for the components.
// Only the test assembly sets TestsBegin, to begin its tests behind the check.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace C1.Win
{
	/// <summary>
	/// A component that names its product.
	/// </summary>
	public interface IProductInfo
	{
	}

	/// <summary>
	/// A component that shows an about box.
	/// </summary>
	public interface IAboutBoxProvider
	{
	}

	/// <summary>
	/// What a licence key says of itself.
	/// </summary>
	internal class LicenseKeyInfo
	{
		private bool isTrial;
		private bool isExpired;

		public bool IsTrial { get { return isTrial; } internal set { isTrial = value; } }
		public bool IsExpired { get { return isExpired; } internal set { isExpired = value; } }
	}

	/// <summary>
	/// The licence provider of the components.
	/// </summary>
	internal class ProviderInfo : LicenseProvider
	{
		// Set by the tests alone; nothing in the product, the example or a setting sets it.
		internal static bool TestsBegin;

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			if (TestsBegin)
				return new TestLicense();
			if (allowExceptions)
				throw new LicenseException(type, instance, "No licence key was found for " + type.Name + ".");
			return null;
		}

		/// <summary>
		/// No key is known here, so none is trial or valid.
		/// </summary>
		public static LicenseKeyInfo ParseLicenseKey(string licenseKey)
		{
			LicenseKeyInfo info = new LicenseKeyInfo();
			info.IsExpired = true;
			return info;
		}

		public static void ShowAboutBox(object component)
		{
			string name = component == null ? "" : component.GetType().Name;
			MessageBox.Show(name + "\n" + typeof(ProviderInfo).Assembly.GetName().Version, "About " + name);
		}

		private class TestLicense : License
		{
			public override string LicenseKey { get { return ""; } }
			public override void Dispose() { }
		}
	}
}
