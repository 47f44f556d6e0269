using System;

namespace Valmebex.Data
{
    public interface IXPlusDAL
    {
        /// <summary>
        /// Determine if database configured as a file
        /// </summary>
        bool isFile();

        bool Save(Site site);

        void SetCustomLocation(String customDatabaseName);
    }
}
