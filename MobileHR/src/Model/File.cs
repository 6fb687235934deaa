/*
 * Pairs a title with a path; neither value is checked here.
 */
namespace MobileHR.Model
{
    using MobileHR.Data.Model;
	using MobileHR.Data.Converter;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class File
	{
		public string Title { get; set; }
		public string Path { get; set; }
	}
}
