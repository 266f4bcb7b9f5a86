// Start example: does Act!'s part for the add-on with the Act! stand-in, and nothing more.
// Usage: ActHost <database folder>
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Act.UI;

/// <summary>
/// Exit codes: 0 after a full load, log on, log off and unload cycle; 1 when any step throws; 2 for
/// wrong usage.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("Usage: ActHost <database folder>");
            return 2;
        }
        ActApplication app = new ActApplication();
        IPlugin plugin = null;
        try
        {
            // The add-on must sit beside this program; loading it by the exe's folder does not
            // depend on the working directory.
            Assembly addOn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OneClickMerge.dll"));
            Type[] types;
            try { types = addOn.GetTypes(); }
            catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }   // the WPF windows' types do not load here
            // First throws when no concrete IPlugin exists, and the catch below turns that into
            // exit code 1.
            Type pluginType = types.First(t => typeof(IPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            // Passing true lets a non-public parameterless constructor be used.
            plugin = (IPlugin)Activator.CreateInstance(pluginType, true);
            Console.WriteLine("Loaded " + pluginType.FullName);

            // OnLoad runs before LogOn, the order the add-on's start-up code gets here.
            plugin.OnLoad(app);
            Console.WriteLine("OnLoad done");

            app.LogOn(args[0], Environment.UserName);
            Console.WriteLine("Logged on to " + app.ActFramework.CurrentDatabase);

            Console.WriteLine("Registered commands:");
            foreach (string urn in app.RegisteredCommands)
                Console.WriteLine("  " + urn);

            app.LogOff();
            Console.WriteLine("Logged off");

            plugin.OnUnLoad();
            Console.WriteLine("OnUnLoad done");
            return 0;
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps exceptions such as the TargetInvocationException that
            // CreateInstance wraps a constructor's failure in.
            Console.WriteLine("Stopped: " + ex.GetBaseException().GetType().Name + ": " + ex.GetBaseException().Message);
            return 1;
        }
    }
}
