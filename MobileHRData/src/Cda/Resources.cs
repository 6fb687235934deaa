using System.IO;

namespace MobileHR.Data.Cda
{
    /// <summary>
    /// The CDA stylesheet that DocumentLoader renders documents with, embedded in this assembly.
    /// </summary>
    public static class Resources
    {
        public static string NEHTA_Generic_CDA_Stylesheet_1_5_0 => Read("NEHTA_Generic_CDA_Stylesheet_1_5_0.xsl");

        internal static string Read(string name)
        {
            using (var reader = new StreamReader(typeof(Resources).Assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// The same stylesheet in dark colours.
    /// </summary>
    public static class ResourcesBlack
    {
        public static string NEHTA_Generic_CDA_Stylesheet_1_5_0_Black => Resources.Read("NEHTA_Generic_CDA_Stylesheet_1_5_0_Black.xsl");
    }
}
