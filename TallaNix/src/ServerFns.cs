/*
 * Creates a TmsConnection and connects it before returning it. The pipe name defaults to TMS, and
 * the user string comes from the given CFS user or from the current Windows account. The
 * credentials also go to CfShare.cfsSetUser, and any failure to connect is rethrown as a
 * GeneralException naming server and pipe.
 */
namespace TallaNix
{
	using System;
	using System.Text;
	using QUANOVAN.Soldario.TmsClient.Misc;
	using QUANOVAN.Soldario.TmsClient.Wraps;
	using QUANOVAN.Soldario.Util;


	public static class ServerFns
	{
		public static TmsConnection CreateConnection(string serverLocation, string serverName, string cfsUser, string cfsPassword)
		{
			if (String.IsNullOrEmpty(serverName)) serverName = "TMS";

			// With no cfsUser, domain DOM and user op, this builds SECTIONS:W:DOM\op; with cfsUser
			// ops it builds SECTIONS:U:ops.
			var user = new StringBuilder();
			user.Append("SECTIONS:");
			if (!String.IsNullOrEmpty(cfsUser))
			{
				user.Append("U:");
				user.Append(cfsUser);
			}
			else
			{
				user.Append("W:");
				if (!String.IsNullOrEmpty(Environment.UserDomainName))
				{
					user.Append(Environment.UserDomainName);
					user.Append("\\");
				}
				user.Append(Environment.UserName);
			}
			// Receives cfsUser as passed, even when it is empty and the Windows account was used
			// above.
			CfShare.cfsSetUser(cfsUser, cfsPassword);

			var connection = new TmsConnection
			{
				Server = serverLocation,
				Pipe = serverName,
				User = user.ToString(),
			};
			try
			{
				connection.EnsureConnected();
			}
			catch (Exception ex)
			{
				throw new GeneralException(String.Format("Нет соединения с сервером {0}\\{1}", serverLocation, serverName), ex);
			}
			return connection;
		}
	}
}
