/*
 * Resolves and creates per-machine and per-user data folders under the common and roaming
 * application data roots, named company then product, and writes byte arrays to files. The product
 * part comes from the product attribute of the given or entry assembly, falling back to the
 * assembly's simple name. With no assembly at all that part is empty, so the folder is just the
 * company one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Valmebex.Utilities
{
	public static class DataLocation
	{
		public static DirectoryInfo GetSharedDataLocation(Assembly defaultAssembly = null, string Company = "Valmebex")
		{
			string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string dataFolder = GetDataFolder(defaultAssembly, Company);

			DirectoryInfo location = new DirectoryInfo(Path.Combine(rootPath, dataFolder));

			// Creating the folder on first use lets callers write into the returned location
			// straight away.
			if (!location.Exists)
				Directory.CreateDirectory(location.FullName);

			return location;
		}

		public static DirectoryInfo GetUserDataLocation()
		{
			string rootPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string dataFolder = GetDataFolder();

			DirectoryInfo location = new DirectoryInfo(Path.Combine(rootPath, dataFolder));

			if (!location.Exists)
				Directory.CreateDirectory(location.FullName);

			return location;
		}

		/// <summary>
		/// Overwrites any existing file, and returns false and logs through Log instead of throwing
		/// when writing fails.
		/// </summary>
		public static bool ByteArrayToFile(string fileName, byte[] byteArray)
		{
			try
			{
				using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
				{
					fileStream.Write(byteArray, 0, byteArray.Length);
					fileStream.Close();
				}
				return true;
			}
			catch (Exception exception)
			{
				Log.Message("Creating file", String.Format("Exception caught saving bytes to file: {0}", exception.ToString()));
			}
			return false;
		}

		private static string GetDataFolder(Assembly defaultAssembly = null, string Company = "Valmebex")
		{
			String dataFolder = String.Empty;

			Assembly assembly = defaultAssembly == null ? Assembly.GetEntryAssembly() : defaultAssembly;
			if (assembly != null)
			{
				AssemblyProductAttribute product = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false).FirstOrDefault() as AssemblyProductAttribute;
				if (product != null && !String.IsNullOrEmpty(product.Product))
					dataFolder = product.Product;
				else
					dataFolder = assembly.GetName().Name;
			}

			return Path.Combine(Company, dataFolder);
		}

	}
}
