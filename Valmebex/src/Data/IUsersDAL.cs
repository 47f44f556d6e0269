/*
 * Looks up users by FTP username and finds each user's data location for a project type.
 */
using System;
using System.Collections.Generic;

namespace Valmebex.Data
{
    public interface IUsersDAL
    {
        Guid GetUserID(string FTPUsername);

        List<User> GetFtpCredentials();

        String GetDataLocation(Guid guid, ValmebexProjectEnum projectType);
    }
}
