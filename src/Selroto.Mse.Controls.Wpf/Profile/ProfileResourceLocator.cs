using System;
using System.Reflection;

namespace Selroto.Mse.Controls.Wpf.Profile
{
	/// <summary>
	/// Utility class for locating resources in the MSE Profile Tool.
	/// </summary>
	internal static class ProfileResourceLocator
	{
		/// <summary>
		/// Gets the path to the resource folder of the profile module containing user control views.
		/// <remarks>
		/// Given in terms of an absolute assembly path, though without the absolute URI prefix part.
		/// </remarks>
		/// </summary>
		public static readonly string ResourceFolderPath = "Profile/Resources/";
		/// <summary>
		/// Gets the path to the resource folder containing all images related to the profile module.
		/// <remarks>
		/// Given in terms of an absolute assembly path, though without the absolute URI prefix part.
		/// </remarks>
		/// </summary>
		public static readonly string ImageResourceFolderPath = "Profile/Resources/Images/";

		/// <summary>
		/// Built once from this assembly's name, so resources resolve here even when the
		/// application's main assembly is another one.
		/// </summary>
		private static readonly string AssemblyBaseUriString = string.Format("pack://application:,,,/{0};component/", Assembly.GetExecutingAssembly().GetName().Name);

		/// <summary>
		/// Gets the full URI for a resource file contained in the resource folder of the profile resources,
		/// <see cref="ResourceFolderPath"/>, by its file name.
		/// </summary>
		/// <param name="resourceName">The file name of a resource (e.g. "File.txt")</param>
		/// <returns>
		/// An absolute URI corresponding to the resource name query and the location of the resource file
		/// in the profile resource folder.
		/// </returns>
		public static Uri GetResourceUri(string resourceName)
		{
			// The name is appended without checking or escaping, so a name containing a slash
			// reaches a subfolder, and a malformed result makes the Uri constructor throw.
			return new Uri(AssemblyBaseUriString + ResourceFolderPath + resourceName, UriKind.Absolute);
		}

		/// <summary>
		/// Gets the full URI for an image file contained in the image resource folder of the profile resources,
		/// <see cref="ImageResourceFolderPath"/>, by its file name.
		/// </summary>
		/// <param name="imageName">The file name of an image (e.g. "Image.png")</param>
		/// <returns>
		/// An absolute URI corresponding to the image name query and the location of the image file
		/// in the profile image resource folder.
		/// </returns>
		public static Uri GetImageResourceUri(string imageName)
		{
			// Same composition as GetResourceUri, but rooted at the images subfolder; for
			// "Image.png" the path ends in "component/Profile/Resources/Images/Image.png".
			return new Uri(AssemblyBaseUriString + ImageResourceFolderPath + imageName, UriKind.Absolute);
		}
	}
}
