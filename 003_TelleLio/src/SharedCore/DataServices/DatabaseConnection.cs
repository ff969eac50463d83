/*
 * Provides one shared SQLite connection, created on the first read of Instance and reused after
 * that by every Data<T> repository. The file sits in the app-data folder and is named after the
 * Android package name plus "_DB".
 */
using System;
using System.IO;
using Android.App;
using Application = Android.App.Application;
using Android.Content;
using SQLite;

namespace SharedCore.DataServices
{

    public sealed class DatabaseConnection : SQLiteConnectionWithLock
    {
        /// <summary>
        /// Passing true makes the Lazy creation thread-safe, so callers arriving at the same moment
        /// on first use still share one connection.
        /// </summary>
        static readonly Lazy<DatabaseConnection> _dbConnection = new Lazy<DatabaseConnection>(() => new DatabaseConnection(), true);

        public static DatabaseConnection Instance => _dbConnection.Value;


        /// <summary>
        /// FullMutex serializes use of the connection across threads, and Create makes the file on
        /// first open.
        /// </summary>
        private DatabaseConnection() : base(new SQLiteConnectionString(Path.Combine(GetDatabaseUrl(), GetDBName()), SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, true))
        {
        }

        /// <summary>
        /// Gets the database URL.
        /// </summary>
        /// <returns>The database URL.</returns>
        private static string GetDatabaseUrl()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <returns>The database name.</returns>
        private static string GetDBName()
        {
            var sKeyDB = Application.Context.PackageName + "_DB";
            return sKeyDB;
        }
    }
}
