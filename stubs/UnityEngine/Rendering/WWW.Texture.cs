// Stand-in for the engine's WWW texture download, written from this project's callers: the downloaded image
// becomes a texture of the pixel size its PNG or JPEG header gives (no pixels are decoded).
namespace UnityEngine
{
    public partial class WWW
    {
        public Texture2D textureNonReadable
        {
            get
            {
                byte[] b = bytes;
                if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P')
                    return new Texture2D(BigEndian(b, 16) << 16 | BigEndian(b, 18), BigEndian(b, 20) << 16 | BigEndian(b, 22));
                for (int i = 2; b.Length > 1 && b[0] == 0xFF && b[1] == 0xD8 && i + 8 < b.Length; i += 2 + BigEndian(b, i + 2))
                    if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3) return new Texture2D(BigEndian(b, i + 7), BigEndian(b, i + 5));
                return new Texture2D(8, 8);
            }
        }

        private static int BigEndian(byte[] b, int at) => b[at] << 8 | b[at + 1];
    }
}
