// Stand-in for the engine's textures and sprites: Texture2D, ImageConversion.LoadImage (reads a PNG's size from its header) and Sprite.Create.
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGBA32 = 4,
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public partial class Texture : Object
	{
		public int width { get; internal set; }

		public int height { get; internal set; }

		public FilterMode filterMode { get; set; }
	}

	public partial class Texture2D : Texture
	{
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
		}

		public TextureFormat format { get; private set; }

		/// <summary>Uploads the pixels to the GPU; there is none here.</summary>
		public void Apply()
		{
		}
	}

	public static partial class ImageConversion
	{
		/// <summary>Resizes the texture to the image's size; false for data that is not a PNG.</summary>
		public static bool LoadImage(Texture2D tex, byte[] data)
		{
			byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
			if (tex == null || data == null || data.Length < 24)
			{
				return false;
			}
			for (int i = 0; i < signature.Length; i++)
			{
				if (data[i] != signature[i])
				{
					return false;
				}
			}
			if (System.Text.Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
			{
				return false;
			}
			tex.width = ReadBigEndian(data, 16);
			tex.height = ReadBigEndian(data, 20);
			return true;
		}

		private static int ReadBigEndian(byte[] data, int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public Rect rect { get; private set; }

		public float pixelsPerUnit { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
	}
}
