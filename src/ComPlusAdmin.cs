/*
 * Manages COM+ applications through the COM+ admin catalog. The constructor loads the Applications
 * collection once, and both methods work on that collection. Creating an application saves each
 * level (the application, its role, the role member) before opening the next, then imports the
 * component.
 */
namespace Soldezo.Chromeleon.COM.Installer
{
  using System;
  using System.Security.Principal;

  internal class ComPlusAdmin
  {
    private dynamic catalog;
    private dynamic apps;

    public ComPlusAdmin()
    {
      // Tries the COMAdmin assembly type first and falls back to the registered ProgID.
      catalog = Activator.CreateInstance(Type.GetType("COMAdmin.COMAdminCatalog, COMAdmin") ?? Type.GetTypeFromProgID("COMAdmin.COMAdminCatalog"));
      apps = catalog.GetCollection("Applications");
      apps.Populate();
    }

    public void CreateApplication(string appName, string componentName)
    {
      var app = apps.Add();

      app.Value["Name"] = appName;
      apps.SaveChanges();

      var roles = apps.GetCollection("Roles", app.Key);
      roles.Populate();
      var creatorOwnerRole = roles.Add();
      creatorOwnerRole.Value["Name"] = "CreatorOwner";
      roles.SaveChanges();

      var users = roles.GetCollection("UsersInRole", creatorOwnerRole.Key);
      users.Populate();
      var currentUser = users.Add();
      // The role's member is the account running this process.
      currentUser.Value["User"] = WindowsIdentity.GetCurrent().Name;
      users.SaveChanges();
      catalog.ImportComponent(appName, componentName);
    }

    public void DeleteApplication(string appName)
    {
      for (int i = 0; i < apps.Count; i++)
      {
        var app = apps.Item(i);
        if (app.Name.ToString() == appName)
        {
          // Only the first application with a matching name is removed, and breaking right away
          // keeps the loop from indexing a collection that has just shrunk.
          apps.Remove(i);
          apps.SaveChanges();
          break;
        }
      }
    }
  }
}
