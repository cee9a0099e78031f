// The start: does the host's part for the plug-ins and no more. It loads the plug-in assemblies,
// calls each IExtensionApplication.Initialize, opens the drawing named on the command line, then
// runs the [CommandMethod] named on each line of standard input (prompts inside a command read the
// lines that follow). At the end of input it saves the drawing.
//
//   mono Example.exe drawing.txt < commands.txt
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Example
{
    public static class Program
    {
        /// <summary>The plug-in assemblies, beside this program.</summary>
        public static readonly string[] PlugIns = { "C3DReportPointAlignTable.dll", "C3DReportBreakline.dll", "AeccSHPMain.dll" };

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: Example.exe <drawing file>");
                return 2;
            }

            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            var applications = new List<IExtensionApplication>();
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (string plugIn in PlugIns)
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, plugIn));
                applications.AddRange(LoadPlugIn(assembly, commands));
            }

            Document doc = Application.DocumentManager.Open(args[0]);
            var commandObjects = new Dictionary<Type, object>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string name = line.Trim();
                if (name.Length == 0)
                {
                    continue;
                }
                Console.WriteLine("Command: " + name);
                if (!commands.TryGetValue(name, out MethodInfo method))
                {
                    Console.WriteLine("Unknown command \"" + name + "\".");
                    continue;
                }
                try
                {
                    doc.ExecuteCommand(name, () => Invoke(method, commandObjects));
                }
                catch (System.Exception ex)
                {
                    System.Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    Console.WriteLine("\nCommand " + name + " failed: " + inner.GetType().Name + ": " + inner.Message);
                }
            }

            doc.Database.SaveAs(doc.Name, DwgVersion.Current);
            Console.WriteLine("\nSaved " + doc.Name);
            applications.ForEach(a => a.Terminate());
            return 0;
        }

        /// <summary>
        /// As the host loads a plug-in: initializes its extension application and registers the
        /// [CommandMethod]s of its command classes (every exported type when it names none).
        /// </summary>
        public static List<IExtensionApplication> LoadPlugIn(Assembly assembly, Dictionary<string, MethodInfo> commands)
        {
            var applications = new List<IExtensionApplication>();
            foreach (ExtensionApplicationAttribute attribute in assembly.GetCustomAttributes<ExtensionApplicationAttribute>())
            {
                var application = (IExtensionApplication)Activator.CreateInstance(attribute.Type);
                application.Initialize();
                applications.Add(application);
            }

            List<Type> commandClasses = assembly.GetCustomAttributes<CommandClassAttribute>().Select(a => a.Type).ToList();
            if (commandClasses.Count == 0)
            {
                commandClasses = LoadableTypes(assembly).Where(t => t.IsPublic).ToList();
            }
            foreach (MethodInfo method in commandClasses.SelectMany(PublicMethods))
            {
                CommandMethodAttribute command = GetCommandAttribute(method);
                if (command != null)
                {
                    commands[command.GlobalName] = method;
                }
            }
            return applications;
        }

        /// <summary>Under Mono a method whose signature names a WPF type can't be inspected; it is no command.</summary>
        private static CommandMethodAttribute GetCommandAttribute(MethodInfo method)
        {
            try
            {
                return method.GetCustomAttribute<CommandMethodAttribute>();
            }
            catch (FileNotFoundException)
            {
                return null;
            }
        }

        private static IEnumerable<MethodInfo> PublicMethods(Type type)
        {
            try
            {
                return type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            }
            catch (TypeLoadException)
            {
                return new MethodInfo[0];
            }
        }

        /// <summary>The types that load here; under Mono those deriving from WPF types don't.</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>Instance command methods run on one object of their class, made on first use.</summary>
        private static void Invoke(MethodInfo method, Dictionary<Type, object> commandObjects)
        {
            object target = null;
            if (!method.IsStatic && !commandObjects.TryGetValue(method.DeclaringType, out target))
            {
                target = commandObjects[method.DeclaringType] = Activator.CreateInstance(method.DeclaringType);
            }
            method.Invoke(target, null);
        }
    }
}
