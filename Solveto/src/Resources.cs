/*
 * Looks up strings in this assembly's Solveto.Solveto resources; Format uses the looked-up string
 * as a composite format string for the given arguments.
 */
using System.Resources;

namespace Solveto
{
	public class Resources
	{
		private static ResourceManager ResourceManager = new ResourceManager("Solveto.Solveto", typeof(Resources).Assembly);

		public static string GetString(string name)
		{
			return ResourceManager.GetString(name);
		}

		public static string Format(string name, params object[] args)
		{
			return string.Format(ResourceManager.GetString(name), args);
		}
	}
}
