using System;
using System.Security.Principal;

namespace GALDALOR.Sesam.Manager.Common
{
    public class UserHelper
    {
        /// <summary>
        /// This function is use to get the current logined user
        /// </summary>
        /// <returns>The upper case of current logined user</returns>
        public static string GetCurrentUserName()
        {
            var currentUser = WindowsIdentity.GetCurrent();
            if (currentUser != null)
            {
                var index = currentUser.Name.LastIndexOf('\\');
                return currentUser.Name.Substring(index + 1).ToUpper();
            }

            return "unknow user";
        }
    }
}
