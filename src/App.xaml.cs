/*
 * Loads libraries that are bundled inside the program's own resources when the runtime cannot find
 * them by the usual means. The constructor hooks the resolve handler before any window is created.
 * The handler turns the requested assembly name into a resource name and loads that assembly from
 * its bytes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Bluetooth_Control_Software
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string resourceName = new AssemblyName(args.Name).Name + ".dll";
            Console.WriteLine(resourceName);

            using (Stream resourceStream = executingAssembly.GetManifestResourceStream(resourceName))
            {
                // Returning null leaves the runtime to report the load failure as usual.
                if (resourceStream == null)
                    return null;

                byte[] assemblyData = new byte[resourceStream.Length];
                resourceStream.Read(assemblyData, 0, assemblyData.Length);
                return Assembly.Load(assemblyData);
            }
        }
    }
}
