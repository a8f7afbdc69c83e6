/*
 * Builds MongoDB connection URLs and keeps one client and one selected database for connecting,
 * pinging, getting collections and dropping databases. CreateClient must run before UseDb or
 * DropDb, and UseDb before Ping or GetCollection, since they use the fields those calls set.
 */
using System;
using MongoDB.Driver;
using MongoDB.Bson;
using log4net;

namespace Dratavo.IoT.Common
{
	public class MongoHelper
	{
		private static readonly ILog Log = LogManager.GetLogger("MongoHelper");

		private MongoClient client;
		private IMongoDatabase database;
		
		public string BuildConnectionString(string u, string p, string h, string port, bool hidePassword)
		{
			if (string.IsNullOrEmpty(h) || string.IsNullOrEmpty(port))
			{
				Log.Error("Server Name and Port are required");
				throw new Exception("Server Name and Port are required");
			}
			if (string.IsNullOrEmpty(u) || string.IsNullOrEmpty(p))
			{
				Log.Error("Username and Password are required");
				throw new Exception("Username and Password are required");
			}
            
			// Escaping keeps characters such as '@' or ':' in the password from splitting the
			// URL's credential and host parts.
			var hidden = Uri.EscapeDataString(p);
			
			if (hidePassword)
			{
				hidden = "?????";
			}
			return "mongodb://" + Uri.EscapeDataString(u) + ":" + hidden + "@" + h + ":" + port;
		}
		
		public bool CreateClient(string connectionString)
		{
			MongoClientSettings settings = MongoClientSettings.FromUrl(new MongoUrl(connectionString));
			// All three timeouts are three seconds, so an unreachable server fails quickly instead
			// of blocking.
			settings.SocketTimeout = new TimeSpan(0, 0, 3);
			settings.ConnectTimeout = new TimeSpan(0, 0, 3);
			settings.ServerSelectionTimeout = new TimeSpan(0, 0, 3);
            
			client = new MongoClient(settings);
			return true;
		}
		
		public bool UseDb(string dbName)
		{
			database = client.GetDatabase(dbName);
			return database != null;
		}
		
		public bool Ping()
		{
			// Wait returns false if the ping hasn't completed within five seconds, while a failed
			// command surfaces as an AggregateException.
			return database.RunCommandAsync((Command<BsonDocument>)"{ping:1}").Wait(5000);
		}
		
		public bool GetCollection(string collName)
		{
			var col = database.GetCollection<BsonDocument>(collName);
			return col != null;
		}
		
		public bool DropDb(string dbName)
		{
			client.DropDatabase(dbName);
			return true;
		}
	}
}
