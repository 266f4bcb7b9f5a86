/*
 * Resolves framework users and their roles for the shared library object. Lookup is by id, by
 * login name, or by case-insensitive display name. A missing user argument defaults to the
 * signed-in user. The two role checks compare the user's role against the framework's
 * administrator and manager roles.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Teams;
using Act.Framework.Users;

namespace IxviVex
{
    public class Users
    {
        private ActLibrary ac;
        ActFramework actfwk;

        public Users(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        public Contact GetMyRecord(User user = null)
        {
            // Recurses once with the current user, so a null argument resolves to the signed-in
            // user's own contact record, or to null when no user is signed in.
            if (user==null && actfwk.CurrentUser != null)
            {
                return GetMyRecord(actfwk.CurrentUser);
            }
            return user?.Contact;
        }

        public User getUser(Guid userId)
        {
            return actfwk.Users.GetUser(userId);
        }
        /// <summary>
        /// A non-blank login name takes priority. The display name is then a fallback only when
        /// checkBothNames is true. Example: getUser("x", "Ann") returns null if login "x" is
        /// unknown, while getUser("x", "Ann", true) tries "Ann".
        /// </summary>
        public User getUser(string loginName,string displayName=null, bool checkBothNames = false)
        {
            User user = null;
            if (!string.IsNullOrWhiteSpace(loginName))
            {
                user = actfwk.Users.GetUser(loginName);
                if(user != null)
                {
                    return user;
                }                
                if (user == null&&checkBothNames)
                {
                    return getUserFromDisplayName(displayName);
                }
                return null;
            }

            // Only reached when loginName is blank, so the display name is searched regardless of
            // checkBothNames.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return null;
            }
            return getUserFromDisplayName(displayName);
        }
        private User getUserFromDisplayName(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName))
            {
                return null;
            }
            // Users with a null display name are skipped. If several names match ignoring case,
            // the first in the collection's order wins.
            return actfwk.Users.Users.FirstOrDefault(x => x.DisplayName != null &&
                    x.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
        }

        public bool isAdimistrator(User user = null)
        {
            user = user ?? actfwk.CurrentUser;
            if(user.Role==actfwk.Roles.Role_Administrator)
            {
                return true;
            }
            return false;
        }

        public bool isAdimistratorOrManager(User user = null)
        {
            user = user ?? actfwk.CurrentUser;
            // Either role qualifies. Any other role, including the framework's other roles, yields
            // false.
            if ((user.Role == actfwk.Roles.Role_Administrator
                || user.Role == actfwk.Roles.Role_Manager))
            {
                return true;
            }
            return false;
        }
    }
}
