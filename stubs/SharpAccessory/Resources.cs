// Stand-in for SharpAccessory.Resources and BriraRa.Resources: embedded resources by enum member,
// and the icon sets, whose art is missing (every icon is a blank transparent placeholder).
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace SharpAccessory.Resources
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class EmbeddedResourceAttribute : Attribute
	{
		public string FileName { get; private set; }

		public EmbeddedResourceAttribute(string fileName)
		{
			FileName = fileName;
		}
	}

	/// <summary>Loads the manifest resource baseName + "." + the file name an enum member's EmbeddedResourceAttribute gives.</summary>
	public sealed class EmbeddedResourceLoader
	{
		private readonly Assembly assembly;
		private readonly string baseName;
		private readonly Type enumType;

		public EmbeddedResourceLoader(Assembly assembly, string baseName, Type enumType)
		{
			this.assembly = assembly;
			this.baseName = baseName;
			this.enumType = enumType;
		}

		public byte[] Load(Enum resource)
		{
			FieldInfo field = enumType.GetField(resource.ToString());
			string name = baseName + "." + field.GetCustomAttribute<EmbeddedResourceAttribute>().FileName;
			using (Stream stream = assembly.GetManifestResourceStream(name))
			{
				if (stream == null)
					throw new FileNotFoundException("Embedded resource not found.", name);
				MemoryStream buffer = new MemoryStream();
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		public string LoadAsText(Enum resource)
		{
			return Encoding.UTF8.GetString(Load(resource)).TrimStart('\uFEFF');
		}
	}

	public enum TangoIcon
	{
		action_Start24x24,
		action_Stop24x24,
		mimetypes_text_x_generic24x24,
		gtk_no24x24,
		gtk_add24x24,
		ActionsEditClearTransparent16,
		AppointmentSoon,
		BookmarkNewNewLight,
		PreferencesDesktopNetworkingLight,
		MediaRecord
	}

	public enum SharpAccessoryIcon
	{
		OkTransparent16,
		DialogError16,
		ArrowUpDownAscending16,
		ArrowUpDownDescending16,
		Cancel,
		Accept,
		ArrowLeft,
		Ok
	}

	public static class TangoIconSet
	{
		public static Bitmap LoadIcon(TangoIcon icon)
		{
			return new Bitmap(24, 24);
		}
	}

	public static class SharpAccessoryIconSet
	{
		public static Bitmap LoadIcon(SharpAccessoryIcon icon)
		{
			return new Bitmap(16, 16);
		}
	}
}

namespace BriraRa.Resources
{
	public enum IconSize
	{
		Size32x32 = 32
	}

	public enum BriraRaIcon
	{
		TaskAutoEvaluation
	}

	public enum EVistaIcon
	{
		Dss
	}

	public static class BriraRaIconSet
	{
		public static Bitmap LoadIcon(BriraRaIcon icon, IconSize size)
		{
			return new Bitmap((int)size, (int)size);
		}
	}

	public static class EVistaIconSet
	{
		public static Bitmap LoadIcon(EVistaIcon icon, IconSize size)
		{
			return new Bitmap((int)size, (int)size);
		}
	}
}
