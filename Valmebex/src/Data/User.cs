/*
 * Holds a user's login, domain and FTP credentials, plus folder-handling settings.
 */
using System;

namespace Valmebex.Data
{
    public class User
    {
        public string Username
        { get; set; }

        public Guid UserID
        { get; set; }

        public string Password
        { get; set; }

        public string Domain
        { get; set; }

        public String FTPUsername
        { get; set; }

        public String FTPPassword
        { get; set; }

        /// <summary>
        /// Folder and MoveFiles are nullable, so an unset value stays distinct from 0 or false.
        /// </summary>
        public int? Folder
        { get; set; }

        public bool? MoveFiles
        { get; set; }

        public int NumberOfChildFolders
        { get; set; }
    }
}
