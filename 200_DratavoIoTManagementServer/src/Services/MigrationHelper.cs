/*
 * Gathers roles, users and groups seen in several sources, merges records that describe the same
 * principal, records which principal holds which role, and turns the result into a T-SQL script.
 * Callers add records through AddRoleInfo and AddUserInfo, pass the returned instances to
 * LinkUserRole, then call GetSql. The script checks for an existing row before each insert, so it
 * can be run more than once.
 */
using log4net;
using Dratavo.Identity.Resources.Enums;

namespace Dratavo.IoT.ManagementServer.Services
{
	class MigrationHelper
	{
		public List<RoleInfo> roleInfos = [];
		public List<UserInfo> userInfos = [];
		public List<(UserInfo, RoleInfo)> links = [];

		//--------------------------------------------------------------------
		public RoleInfo AddRoleInfo( int? localId, int? idpId, string idpRefId, string name )
		{
			// An empty reference becomes null, so it counts as unknown rather than as a key that
			// conflicts with every other reference.
			if( idpRefId == "" )
				idpRefId = null;
			// The first stored role whose known fields do not contradict the known arguments is
			// treated as the same role, and its missing values are filled in. For example, an
			// entry with localId 5 and name "Admin" matches a call with idpId 3 and name "Admin",
			// and afterwards holds both localId 5 and idpId 3. An entry with no fields set matches
			// any call.
			foreach( var r in roleInfos )
			{
				if( r.localId.HasValue && localId.HasValue && r.localId != localId )
					continue;
				if( r.idpId.HasValue && idpId.HasValue && r.idpId != idpId )
					continue;
				if( r.idpRefId != null && idpRefId != null && r.idpRefId != idpRefId )
					continue;
				if( r.name != null && name != null && r.name != name )
					continue;
				if( localId.HasValue )
					r.localId = localId;
				if( idpId   .HasValue )
					r.idpId = idpId;
				if( idpRefId!= null )
					r.idpRefId= idpRefId;
				if( name!= null )
					r.name= name;
				return r;
			}
			var n= new RoleInfo
			{
				localId = localId,
				idpId = idpId,
				idpRefId = idpRefId,
				name = name
			};
			roleInfos.Add( n );
			return n;
		}

		//--------------------------------------------------------------------
		public UserInfo AddUserInfo( int? localId, int? idpId, string idpRefId, string? fname=null,string? lname = null, string? email = null, string?uname= null, UserTypeEnum? utype = null )
		{
			// An identity provider id of 0 is treated as absent, so it neither conflicts with nor
			// overwrites a real id.
			if( idpId == 0 )
				idpId = null;
			// Users and groups are matched by ids and reference only. Names, email and type never
			// block a match, and any non-null ones overwrite the stored values.
			foreach( var u in userInfos )
			{
				if( u.localId.HasValue && localId.HasValue && u.localId != localId )
					continue;
				if( u.idpId.HasValue && idpId.HasValue && u.idpId != idpId )
					continue;
				if( u.idpRefId != null && idpRefId != null && u.idpRefId != idpRefId )
					continue;
				if( localId.HasValue )
					u.localId = localId;
				if( idpId   .HasValue )
					u.idpId = idpId;
				if( idpRefId!= null )
					u.idpRefId= idpRefId;
				if( fname!= null )
					u.fname= fname;
				if( lname!= null )
					u.lname= lname;
				if( email!= null )
					u.email= email;
				if( uname!= null )
					u.uname= uname;
				if( utype.HasValue)
					u.utype= utype;
				return u;
			}
			var n = new UserInfo
			{
				localId = localId,
				idpId = idpId,
				idpRefId = idpRefId,
				fname = fname,
				lname = lname ,
				email = email,
				uname = uname,
				utype = utype
			};
			userInfos.Add( n );
			return n;
		}

		//--------------------------------------------------------------------
		public void LinkUserRole( UserInfo userInfo, RoleInfo roleInfo )
		{
			// A pair is skipped only when both items are the very instances already linked, as
			// returned by the Add methods.
			foreach( var l in links )
				if( l.Item1 == userInfo && l.Item2 == roleInfo)
					return;
			links.Add((userInfo, roleInfo));
		}

		//--------------------------------------------------------------------
		static string Esc( string value ) => value?.Replace( "'", "''" );

		//--------------------------------------------------------------------
		public string GetSql()
		{
			// Statements are emitted in dependency order (roles, then groups, then users, then
			// links) because each link statement looks up its role, user or group id by name or
			// ExternalId.
			var sb = new System.Text.StringBuilder();

			//----------------------------------------------------------------
			sb.AppendLine();
			// add roles
			foreach( var r in roleInfos )
			{
				// Each value goes through Esc, which doubles single quotes for SQL literals; a
				// null value concatenates as an empty string, so a missing value becomes ''.
				sb.AppendLine("IF NOT Exists (select 1 from SecurityRoles where name = '" + Esc(r.name) + "') BEGIN");
				sb.AppendLine("  insert into SecurityRoles values('" + Esc(r.name) + "', null, GETUTCDATE(), GETUTCDATE(), 0)" );
				sb.AppendLine( "END" );
			}

			// add all groups
			foreach( var u in userInfos )
			{
				// its a group
				if( ! IsUser(u.utype) )
				{
					// Group inserts are guarded by an existence check on the external reference,
					// so running the script twice does not insert the groups again.
					sb.AppendLine( "IF NOT Exists (select 1 from SecurityGroups where ExternalId = '" + Esc(u.idpRefId) + "') BEGIN" );
					sb.AppendLine( "  insert into SecurityGroups values('"+Esc(u.fname)+"', 'DRATAVO_Identity', '"+ Esc(u.idpRefId) +"', GETUTCDATE(), GETUTCDATE(), null, null)" );
					sb.AppendLine( "END" );
				}
			}
			// add all users
			foreach( var u in userInfos )
			{
				// its a user
				if( IsUser(u.utype) )
				{
					if (u.localId.HasValue)
					{
						// For a user that already exists locally, the ExternalId is written first,
						// so the existence check below finds that row and skips the insert.
						sb.AppendLine($"update SecurityUsers set ExternalId = '{Esc(u.idpRefId)}' where id = {u.localId};");
					}

					sb.AppendLine($"IF NOT EXISTS (select 1 from SecurityUsers where ExternalId = '{Esc(u.idpRefId)}') BEGIN");
					// The values are positional, so their order must match the SecurityUsers
					// columns; the stored name is the first and last name joined by a space.
					sb.AppendLine( "  insert into SecurityUsers values(1, '"+Esc(u.fname) +" "+ Esc(u.lname) +"', '"+ Esc(u.email) +"', null, '"+ Esc(u.uname) +"', 0, 0, null, null, 'DRATAVO_Identity', '"+ Esc(u.idpRefId) +"', GETUTCDATE(), GETUTCDATE(), null, null)");
					sb.AppendLine("END " );
				}
			}
			// connect users to roles
			sb.AppendLine( "declare @uid integer" );
			sb.AppendLine( "declare @rid integer" );
			sb.AppendLine( "declare @gid integer" );
			foreach( var l in links )
				if( IsUser( l.Item1.utype ))
				{
				sb.AppendLine( "select @uid = id from securityUsers where ExternalId = '"+ Esc(l.Item1.idpRefId) +"'" );
				sb.AppendLine( "select @rid = id from SecurityRoles where [name] = '"+Esc(l.Item2.name)+"'" );
				sb.AppendLine( "IF NOT Exists (select 1 from SecurityUserRoles where SecurityUserId = @uid and SecurityRoleId = @rid) BEGIN" );
				sb.AppendLine( "  insert into SecurityUserRoles values(@uid, @rid)" );
				sb.AppendLine( "END" );
			}
			foreach (var l in links)
				if (!IsUser(l.Item1.utype))
				{
					sb.AppendLine("select @gid = id from securityGroups where ExternalId = '" + Esc(l.Item1.idpRefId) + "'");
					sb.AppendLine("select @rid = id from SecurityRoles where [name] = '" + Esc(l.Item2.name) + "'");
					sb.AppendLine("IF NOT Exists (select 1 from SecurityRoleGroups where SecurityRoleId = @rid and SecurityGroupId = @gid) BEGIN");
					sb.AppendLine("  insert into SecurityRoleGroups values(@rid, @gid)");
					sb.AppendLine("END");
				}
			return sb.ToString();
		}

		//--------------------------------------------------------------------
		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.AppendLine( "");
			sb.AppendLine( "roles" );
			foreach( var r in roleInfos )
				sb.AppendLine( r.ToString());
			sb.AppendLine( "users" );
			foreach( var u in userInfos )
				sb.AppendLine( u.ToString());
			sb.AppendLine( "links" );
			foreach( var l in links )
				sb.AppendLine( $"link {l.Item1}  |  {l.Item2}");
			return sb.ToString();
		}
		/// <summary>
		/// Only the six listed types count as users. A null type or any other value is treated as a
		/// group in GetSql.
		/// </summary>
		bool IsUser(UserTypeEnum? ut)
		{
			if (!ut.HasValue)
				return false;
			if (ut == UserTypeEnum.LocalUser)
				return true;
			if (ut == UserTypeEnum.ADUser)
				return true;
			if (ut == UserTypeEnum.AzureAdUser)
				return true;
			if (ut == UserTypeEnum.LdapUser)
				return true;
			if (ut == UserTypeEnum.OktaUser)
				return true;
			if (ut == UserTypeEnum.SamlUser)
				return true;
			return false;
		}
	}
	/// <summary>
	/// One role as collected by AddRoleInfo; any field may stay null until a later call supplies
	/// it.
	/// </summary>
	class RoleInfo
	{
		public int? localId;
		public int? idpId;
		public string idpRefId;
		public string name;
		public override string ToString() { return $"role {localId}  |  {idpId}  |  {idpRefId}  |  {name}" ; }
	}
	/// <summary>
	/// One user or group as collected by AddUserInfo; utype decides which table GetSql writes it
	/// to.
	/// </summary>
	class UserInfo
	{
		public int? localId;
		public int? idpId;
		public string idpRefId;
		public string fname;
		public string lname;
		public string email;
		public string uname;
		public UserTypeEnum? utype;
		public override string ToString() { return $"user {localId}  |  {idpId}  |  {idpRefId}  |  {fname} {lname} {email} {uname} {utype}"; }
	}
}
