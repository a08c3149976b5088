namespace CaldaVel.Properties
{
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Drawing;
	using System.Globalization;
	using System.Resources;

	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new ResourceManager("CaldaVel.Properties.Resources", typeof(Resources).Assembly);
				}

				return resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static Bitmap _728
		{
			get { return (Bitmap)ResourceManager.GetObject("_728", resourceCulture); }
		}

		internal static Bitmap accCal
		{
			get { return (Bitmap)ResourceManager.GetObject("accCal", resourceCulture); }
		}

		internal static Bitmap accCal_64x64
		{
			get { return (Bitmap)ResourceManager.GetObject("accCal_64x64", resourceCulture); }
		}

		internal static Bitmap calibration1
		{
			get { return (Bitmap)ResourceManager.GetObject("calibration1", resourceCulture); }
		}

		internal static Bitmap check
		{
			get { return (Bitmap)ResourceManager.GetObject("check", resourceCulture); }
		}

		internal static Bitmap cross
		{
			get { return (Bitmap)ResourceManager.GetObject("cross", resourceCulture); }
		}

		internal static Bitmap interference
		{
			get { return (Bitmap)ResourceManager.GetObject("interference", resourceCulture); }
		}

		internal static Bitmap loadingspinner
		{
			get { return (Bitmap)ResourceManager.GetObject("loadingspinner", resourceCulture); }
		}

		internal static Bitmap magCal
		{
			get { return (Bitmap)ResourceManager.GetObject("magCal", resourceCulture); }
		}

		internal static Bitmap no_image_available
		{
			get { return (Bitmap)ResourceManager.GetObject("no_image_available", resourceCulture); }
		}

		internal static Bitmap outliers
		{
			get { return (Bitmap)ResourceManager.GetObject("outliers", resourceCulture); }
		}

		internal static Bitmap SensorTypeL
		{
			get { return (Bitmap)ResourceManager.GetObject("SensorTypeL", resourceCulture); }
		}

		internal static Bitmap SensorTypeLSmall
		{
			get { return (Bitmap)ResourceManager.GetObject("SensorTypeLSmall", resourceCulture); }
		}

		internal static Bitmap spinner
		{
			get { return (Bitmap)ResourceManager.GetObject("spinner", resourceCulture); }
		}

		internal static Bitmap spread
		{
			get { return (Bitmap)ResourceManager.GetObject("spread", resourceCulture); }
		}
	}
}
