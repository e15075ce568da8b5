using System;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Windows;
using Host;

namespace ZalnoNia
{
   class ServiceUtils
   {
      public static String GetExePath()
      {
         string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
         // Ensures a trailing backslash so file names can be appended directly.
         if (path != "" && path[path.Length - 1] != '\\')
            path += '\\';

         return path;
      }

      // default service name
      static string service_name = "FastZalnoNiaService";
      public static bool ServerSetupInstall()
      {
         if (ServiceUtils.IsServiceRunning(service_name))
         {
            // An already running service still has to be listening before it counts as installed.
            return WaitForPort();
         }

         String exepath = "";
         try
         {
            String path = GetExePath();
            exepath = path + "ServerSetup.exe";
            if (File.Exists(exepath) == false)
               return false;

            // runas through the shell asks for elevation; a refusal comes back as Win32 error 1223
            // and is caught below.
            Process p = Process.Start(new ProcessStartInfo()
            {
               Verb = "runas",
               UseShellExecute = true,
               FileName = exepath,
               Arguments = "-install -exit -silent",
               WorkingDirectory = path,
            });
         if (p != null)
         {
            try
            {
               // Wait up to 60 seconds for ServerSetup to exit.
               p.WaitForExit(60000);
            }
            catch (Exception ex)
            {
               // if process.HasExited/Failed, just continue.
            }
         }
         else
         {
            // If p == null then the process was already running
            System.Threading.Thread.Sleep(5000);
         }
      }
      catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == 1223)
         {
            // The user refused to allow privileges elevation so exit
            return false;
         }
         catch (Exception ex)
         {
            return false;
         }

         /* Wait for up to 30 seconds for the install to finish */
         int i = 0;
         // Polls once a second and gives up after about 31 checks.
         while (!ServiceUtils.IsServiceRunning(service_name))
         {
            System.Threading.Thread.Sleep(1000);
            i++;

            // Wait up to 30 seconds
            if (i > 30)
               return false;
         }

         // Now that the process has started, wait for the server to begin listening on
         // its configured TCP port so the service is actually ready to accept connections —
         // otherwise the caller can connect before the port is bound and fail.
         return WaitForPort();
      }

      static bool WaitForPort()
      {
         // Used when the server configuration cannot be read or gives no positive port.
         int port = 8754;
         try
         {
            ServerConfiguration config = ServerConfiguration.LoadConfig(ServerConfiguration.GetConfigPath());
            if (config != null && config.NetworkPort > 0)
               port = config.NetworkPort;
         }
         catch { }

         int i = 0;
         // Polls every half second, up to 21 attempts, so about 10 seconds plus each 1 second
         // connect timeout.
         while (!IsPortListening(port))
         {
            System.Threading.Thread.Sleep(500);
            i++;
            if (i > 20) // up to 10 seconds
               return false;
         }

         return true;
      }

      static bool IsPortListening(int port)
      {
         try
         {
            using (var client = new System.Net.Sockets.TcpClient())
            {
               // Connecting to loopback proves only that something accepts on the port, not that
               // it is this service.
               var result = client.BeginConnect("127.0.0.1", port, null, null);
               bool connected = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));
               if (connected)
               {
                  client.EndConnect(result);
                  return true;
               }
               return false;
            }
         }
         catch
         {
            return false;
         }
      }

      public static bool ServerSetupUninstall()
      {
         // A service that is stopped but still installed counts as uninstalled here.
         if (ServiceUtils.IsServiceRunning(service_name) == false)
            return true;

         try
         {
            String path = GetExePath();
            Process.Start(new ProcessStartInfo()
            {
               Verb = "runas",
               UseShellExecute = true,
               FileName = path + "ServerSetup.exe",
               Arguments = "-uninstall -exit -silent",
               WorkingDirectory = path,
            });
         }
         catch (Exception ex)
         {
            new ZalnoNia.FvcDialog(Application.Current.TryFindResource("Dialog_FailedStopServer_Title") as string ?? "Failed to stop server", ex.Message).Show();
            Console.WriteLine(ex.Message);
            return false;
         }

         /* Wait for up to 30 seconds for the uninstall to finish */
         int i = 0;
         // Waits until the service is no longer running, up to about 31 seconds.
         while (ServiceUtils.IsServiceRunning(service_name))
         {
            System.Threading.Thread.Sleep(1000);
            i++;

            // Wait up to 30 seconds
            if (i > 30)
               return false;
         }

         return true;
      }

      // Return true if the default (hard-coded) service name is running
      public static bool IsServiceRunning()
      {
         return IsServiceRunning(service_name);
      }

      // Test if the passed service is running
      public static bool IsServiceRunning(string serviceName)
      {
         try
         {
            // A missing service throws, which is logged and treated as not running.
            if (new ServiceController(serviceName).Status == ServiceControllerStatus.Running)
               return true;
         }
         catch (Exception ex)
         {
            Console.WriteLine(ex.Message);
         }

         return false;
      }

   }
}
