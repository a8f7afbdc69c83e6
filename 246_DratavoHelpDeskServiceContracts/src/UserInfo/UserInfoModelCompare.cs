using System.Collections.Generic;


namespace Dratavo.HelpDesk.Service.Contracts.UserInfo
{
    /// <summary>
    /// Two records count as the same user if any one rule matches: same non-null id, or same user
    /// type with the same non-empty e-mail, the same user name and domain, or the same user name
    /// and non-empty SID.
    /// </summary>
    public class UserInfoModelCompare : IEqualityComparer<UserInfoModel>
    {
        public bool Equals(UserInfoModel x, UserInfoModel y)
        {
            bool xyAreNull = x == null && y == null;

            bool xyEqualByUserInfoId = false;
            bool xyEqualByEmail = false;
            bool xyEqualByNameAndDomain = false;
            bool xyEqualBySid = false;

            if (x != null && y != null)
            {
                xyEqualByUserInfoId = x.UserInfoId != null 
                    && y.UserInfoId != null 
                    && x.UserInfoId == y.UserInfoId;

                xyEqualByEmail = x.UserType == y.UserType
                    && !string.IsNullOrEmpty(x.Email)
                    && !string.IsNullOrEmpty(y.Email)
                    && x.Email == y.Email;

                xyEqualByNameAndDomain = x.UserType == y.UserType
                    && !string.IsNullOrEmpty(x.UserName)
                    && !string.IsNullOrEmpty(y.UserName)
                    && x.UserName == y.UserName
                    && (x.Domain == y.Domain || (string.IsNullOrEmpty(x.Domain) && string.IsNullOrEmpty(y.Domain)));

                xyEqualBySid = x.UserType == y.UserType
                    && !string.IsNullOrEmpty(x.UserName)
                    && !string.IsNullOrEmpty(y.UserName)
                    && x.UserName == y.UserName
                    && x.Sid == y.Sid
                    && !string.IsNullOrEmpty(x.Sid)
                    && !string.IsNullOrEmpty(y.Sid);
            }

            return xyAreNull
                || xyEqualByUserInfoId
                || xyEqualByEmail
                || xyEqualByNameAndDomain
                || xyEqualBySid;
        }

        /// <summary>
        /// Hashes no field, because Equals matches by any one of several rules, so every non-null
        /// record gets the same hash and records that Equals matches always hash alike.
        /// </summary>
        public int GetHashCode(UserInfoModel obj)
        {
            // Starts from the FNV-1a offset basis and multiplies once by the FNV prime for non-null;
            // overflow wraps because the context is unchecked.
            int hash = unchecked((int)2166136261);

            if (obj != null)
            {
                hash = unchecked(hash * 16777619);
            }

            return hash;
        }
    }
}
