using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Valmebex.SydeRex.Properties;

namespace SydeRex.Tests.Program.Cloud
{
    // Starts the cloud stand-in (stubs/CloudService, copied beside the tests) on a free port with a users file,
    // and points the program's proxy and remote settings at it.
    public class CloudServiceFixture : IDisposable
    {
        public const string User = "surveyor", Password = "n0ise-Pass";
        public const string Reader = "reader", ReaderPassword = "r3ad|er";
        public const string Mapper = "mapper", MapperPassword = "Leak>F0und?"; // "mapper|Leak>F0und?" in base64 has '+' and '/'
        public static readonly Guid UserId = new Guid("5a0c1f4e-2b7d-4e8a-9c3f-6d1e2a4b8c70"), ReaderId = new Guid("0e7d3b2a-91c4-4f60-8a5b-3c2d1e0f9a84");
        public static readonly Guid MapperId = new Guid("7c4e2a91-5d3b-4f08-b6a1-9e0d8c2f3b57");
        public readonly string Root, ServiceFolder;
        public readonly int Port;
        private readonly Process process;
        private readonly IWebProxy previousProxy = WebRequest.DefaultWebProxy;

        public CloudServiceFixture()
        {
            Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "syderex-cloud-" + Guid.NewGuid().ToString("N"))).FullName;
            ServiceFolder = Path.Combine(Root, "service");
            string users = Path.Combine(Root, "users.txt");
            File.WriteAllText(users, "# user password guid\n" + User + " " + Password + " " + UserId + "\n" + Reader + " " + ReaderPassword + " " + ReaderId + "\n"
                + Mapper + " " + MapperPassword + " " + MapperId + "\n");
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string exe = Path.Combine(Path.GetDirectoryName(typeof(CloudServiceFixture).Assembly.Location), "CloudService.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            string arguments = string.Format("{0} \"{1}\" \"{2}\"", Port, users, ServiceFolder);
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments)
            { UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true });
            var ready = new ManualResetEventSlim();
            new Thread(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                    if (line.StartsWith("listening")) ready.Set();
            }) { IsBackground = true }.Start();
            if (!ready.Wait(30000)) throw new InvalidOperationException("the cloud stand-in did not start");

            Settings.Default.ProxyAuto = false;
            Settings.Default.ProxyDomain = "http://127.0.0.1";
            Settings.Default.ProxyPort = Port.ToString();
            Settings.Default.ProxyUsername = "";
            Settings.Default.RemoteUsername = User;
            Settings.Default.RemotePassword = Password;
            // Mono's WCF client ignores the binding's ProxyAddress (set by RemoteRoutine) and takes the default proxy.
            if (mono) WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
            // Mono's WCF (ConfigUtil.GetTypeFromConfigString) finds the endpoint's contract by its ConfigurationName
            // in a cache it fills by reading every type of every loaded assembly, which throws on the program's WPF
            // types: give the cache the entry that reading would have made.
            if (mono)
            {
                var wcf = typeof(Valmebex.SydeRex.PhocusServiceClient.Phocus3LoggerClient).BaseType.Assembly;
                var found = Activator.CreateInstance(wcf.GetType("System.ServiceModel.Configuration.NamedConfigType", true), true);
                found.GetType().GetProperty("Name").SetValue(found, "PhocusServiceClient.IPhocus3Logger");
                found.GetType().GetProperty("Category").SetValue(found, 1); // NamedConfigCategory.Contract
                found.GetType().GetProperty("Type").SetValue(found, typeof(Valmebex.SydeRex.PhocusServiceClient.IPhocus3Logger));
                ((System.Collections.IList)wcf.GetType("System.ServiceModel.Configuration.ConfigUtil", true)
                    .GetField("cached_named_config_types", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Add(found);
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = previousProxy;
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
