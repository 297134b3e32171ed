/*
 * Keeps a client and project name on a singleton and joins them into one identifier that every
 * stat sender in this set posts as client_project.
 */
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    public class Mn_AppInfo : Mn_Singleton<Mn_AppInfo>
    {
        [Header("App Identifier")]
        [SerializeField] private string client;
        [SerializeField] private string project;

        public string Client => client;
        public string Project => project;
        public void ChangeClient(string newClient){client = newClient;}
        public void ChangeProject(string newProject){project = newProject;}

        public string AppIdentifier
        {
            get
            {
                if (string.IsNullOrWhiteSpace(client) || string.IsNullOrWhiteSpace(project))
                    return string.Empty;

                // Trim removes only outer whitespace and Replace changes only spaces: client " Big
                // Room " and project "Quiz App" give "Big_Room_Quiz_App", and inner tabs stay as
                // they are.
                string c = client.Trim().Replace(' ', '_');
                string p = project.Trim().Replace(' ', '_');

                return $"{c}_{p}";
            }
        }
    }
}
