// Stand-in for the product's platform server module PtCoreServer.dll, which is not in this code.
// It serves only what the launcher asks of a platform: /Admin/version.pt and the module cabinets
// /Admin/agent.cab and /Admin/viewer.cab, found beside this assembly.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using CalviRio;

namespace PtCoreServer
{
    /// <summary>
    /// Keeps one HttpListener and its foreground serving thread under m_lock. Calling
    /// RunPlatformService while it is already serving does nothing. StopPlatformService closes the
    /// listener, which makes GetContext throw and ends the loop, and then joins the thread. Any
    /// other path, or a cabinet that is not in the assembly's folder, gets 404 with an empty body.
    /// </summary>
    public static class PtProgram
    {
        private static readonly object m_lock = new object();
        private static HttpListener m_listener;
        private static Thread m_thread;
        private static string m_version;
        private static string m_folder;

        /// <summary>
        /// Starts serving on the configuration's server port and returns; a foreground thread
        /// keeps the process alive until StopPlatformService.
        /// </summary>
        public static void RunPlatformService(object[] parameters)
        {
            ServerConfiguration sc = ServerConfiguration.GetConfigurationFromObjectArray(parameters);
            ushort port = sc.GetServerPort();
            lock (m_lock)
            {
                if (m_listener != null)
                {
                    return;
                }
                m_version = sc.CurrentVersion ?? "";
                m_folder = Path.GetDirectoryName(typeof(PtProgram).Assembly.Location);

                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://*:" + port + "/");
                listener.Start();

                m_listener = listener;
                m_thread = new Thread(Serve);
                m_thread.Name = "PtCoreServer";
                m_thread.IsBackground = false;
                m_thread.Start(listener);
            }
            Console.WriteLine("PtCoreServer: serving on port {0}, version {1}", port, m_version);
        }

        public static void StopPlatformService(object[] parameters)
        {
            HttpListener listener;
            Thread thread;
            lock (m_lock)
            {
                listener = m_listener;
                thread = m_thread;
                m_listener = null;
                m_thread = null;
            }
            if (listener == null)
            {
                return;
            }
            listener.Close();
            thread.Join();
            Console.WriteLine("PtCoreServer: stopped");
        }

        private static void Serve(object state)
        {
            HttpListener listener = (HttpListener)state;
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // the listener was closed by StopPlatformService
                    break;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // the client went away; keep serving
                }
            }
        }

        private static void Answer(HttpListenerContext _context)
        {
            HttpListenerResponse response = _context.Response;
            string path = _context.Request.Url.AbsolutePath;
            byte[] body = null;

            if (String.Compare(path, "/Admin/version.pt", true) == 0)
            {
                body = Encoding.UTF8.GetBytes(m_version);
                response.ContentType = "text/plain; charset=utf-8";
            }
            else if (String.Compare(path, "/Admin/agent.cab", true) == 0 || String.Compare(path, "/Admin/viewer.cab", true) == 0)
            {
                string file = m_folder + Path.DirectorySeparatorChar + Path.GetFileName(path).ToLowerInvariant();
                if (File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                    response.ContentType = "application/vnd.ms-cab-compressed";
                }
            }

            if (body == null)
            {
                response.StatusCode = 404;
                body = new byte[0];
            }
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
