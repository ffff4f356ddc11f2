using System;
using System.IdentityModel.Selectors;

namespace IXVEVO.Device.Proxy
{
    /// <summary>
    /// This class is used to Authenticate the User credential passed in WCF EndPoint headers
    /// This class will restrict access to the service , if the user credential is null
    /// </summary>
    public class CustomUserNameValidator : UserNamePasswordValidator
    {
        public override void Validate(string userName, string password)
        {
            // return if the userName or password is null , if so throw error
            if (userName == null || password == null)
            {
                throw new ArgumentNullException();
            }
        }
    }
}
