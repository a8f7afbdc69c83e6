/*
 * Lists user and directory attributes as numbered members. They cover personal and contact
 * details, organisation fields, lockout state, group and role ids, connection details and a run of
 * RID entries.
 */
namespace Dratavo.Identity.Resources.Enums
{
    public enum SystemAttributesEnum
    {
        /// <summary>
        /// Values run from 1 to 42 without gaps, so casting any int in that range gives a named
        /// member, while 0 matches none.
        /// </summary>
        FIRSTNAME = 1,
        LASTNAME = 2,
        EMAIL = 3,
        PHONENUMBER = 4,
        MOBILE = 5,
        STATE = 6,
        COUNTRY = 7,
        POSTALADDRESS = 8,
        ORGNIZATION = 9,
        ORGNIZATIONUNIT = 10,
        DEPARTMENT = 11,
        EMPLOYEENUMBER = 12,
        MANAGER = 13,
        MEMBEROF = 14,
        ROLES = 15,
        LASTLOGINDATE = 16,
        STREET = 17,
        BUILDINGNAME = 18,
        ROOMNUMBER = 19,
        BUSINESSCATEGORY = 20,
        ID = 21,
        ACCESSFAILEDCOUNT = 22,
        LOCKOUTEND = 23,
        LOCKOUTENABLED = 24,
        USERTYPE = 25,
        GROUPIDS = 26,
        ROLEIDS = 27,
        DESIGNATION = 28,
        COMPANYID = 29,
        CONNECTIONID = 30,
        CREATEDDATE = 31,
        SAMACCOUNTNAME = 32,
        USERNAME = 33,
        CONNECTIONNAME = 34,
        CONNECTIONTYPE = 35,
        /// <summary>
        /// Members 36 to 40 pair a RID with the user, group, company, connection and role kinds
        /// listed earlier.
        /// </summary>
        USERRID = 36,
        GROUPRID = 37,
        COMPANYRID = 38,
        CONNECTIONRID = 39,
        ROLERID = 40,
        ACTIVE = 41,
        DOMAINNAME = 42
    }
}
