/*
 * Wraps the framework's team collection for lookups. A team is found by an exact, case-sensitive
 * name match. The current user's teams are listed when no user is given. A membership check by
 * name goes through that lookup and answers false when no team has the name.
 */
using Act.Framework;
using Act.Framework.Teams;
using Act.Framework.Users;

namespace IxviVex
{
    public class Teams
    {
        ActLibrary ac;
        ActFramework actfwk;

        public Teams(ActLibrary actLibrary)
        {
            ac = actLibrary;
            actfwk = ac.actfwk;
        }

        public Team getTeam(string teamName)
        {
            foreach (var team in actfwk.Teams.Teams)
            {
                if (team.Name == teamName)
                {
                    return team;
                }
            } 
            // Reached when no team name matches, which the string overload of isUserInTeam turns
            // into false.
            return null;
        }

        public Team[] GetMyTeams(User user = null)
        {
            if (user == null)
            {
                user = ac.actfwk.CurrentUser;
            }
            return actfwk.Teams.GetUsersTeams(user);
        }
        public bool isUserInTeam(User _User,string _TeamName)
        {
            var team = getTeam(_TeamName);
            return isUserInTeam(_User,team);
        }
        public bool isUserInTeam(User user, Team team)
        {
            if (team == null)
            {
                return false;
            }
            return team.ContainsUser(user);
        }
    }
}
