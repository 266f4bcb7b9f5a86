/*
 * Exposes facts about an Act database through a stored framework instance: subscriber status,
 * schema version, session users and lock state. Apart from Version, which is read once in the
 * constructor, each property queries the framework on every access. Nothing is cached, so repeated
 * reads can differ.
 */
using Act.Framework.Event;
using System;

namespace IxviVex
{
    public class ActDatabase
    {
        #region Properties

        public Assembly Version { get; private set; }

        public bool isRemoteDatabase => actfwk.ActDatabase.IsSubscriber;

        public static DateTime actMinDate => new DateTime(1900, 1, 1);

        #endregion

        #region Constructor

        public ActDatabase(Act.Framework.ActFramework actFwk)
        {
            actfwk = actFwk;
            // The schema version is read only here, so every later read of Version returns this
            // value.
            Version = new Assembly(actfwk.ActDatabase.SchemaVersion);
        }

        #endregion

        #region Public

        public bool IsRemoteDB => actfwk.ActDatabase.IsSubscriber;
        public bool CanLockImmediately => actfwk.Database.CanILockImmediately();

        public int NumberOfLoggedInUsers => actfwk.ActDatabase.GetActiveUsersCount();

        public string LoggedInUserNames
        {
            get
            {
                // Names are joined one per line, with a trailing newline, and a null user array
                // yields an empty string.
                var ret_val = new System.Text.StringBuilder();
                var users = GetLoggedInUsers;
                if (users != null)
                {
                    foreach (var user in users)
                    {
                        ret_val.AppendLine(user.UserName);
                    }
                }
                return ret_val.ToString();
            }
        }

        public Act.Framework.ActDatabase.SessionUser[] GetLoggedInUsers => actfwk.ActDatabase.GetSessionUsers();

        public Act.Framework.ActDatabase.DatabaseLockInformation GetDBLockInfo => actfwk.ActDatabase.RetrieveDatabaseLockInfo();

        /// <summary>
        /// Each lock check fetches fresh lock info, so calling isDBLocked and then isDBUnlocked may
        /// see two different states.
        /// </summary>
        public Act.Framework.DatabaseLockType GetDBLockStatus => GetDBLockInfo.LockType;

        public bool isDBLocked => GetDBLockStatus == Act.Framework.DatabaseLockType.Locked;

        public bool isDBUnlocked => GetDBLockStatus == Act.Framework.DatabaseLockType.Unlocked;

        public bool isDBLockPending => GetDBLockStatus == Act.Framework.DatabaseLockType.LockPending;

        #endregion

        #region Private

        private Act.Framework.ActFramework actfwk = default;

        #endregion
    }
}
