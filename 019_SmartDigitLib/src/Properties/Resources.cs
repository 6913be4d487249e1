using System.Drawing;

namespace SmartDigitLib.Properties
{
    /// <summary>
    /// The button images, embedded as PNG files beside this class.
    /// </summary>
    internal static class Resources
    {
        internal static Image ok_24 => Load("ok_24.png");
        internal static Image cancelar_24 => Load("cancelar_24.png");

        private static Image Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("SmartDigitLib.Properties." + name))
                return new Bitmap(Image.FromStream(stream));
        }
    }
}
