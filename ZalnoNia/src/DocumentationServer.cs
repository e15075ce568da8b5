/*
 * Start binds one HttpListener to a fixed loopback port and runs the Serve loop on the thread
 * pool; it does nothing while a listener exists or when the docs folder is absent. Serve maps each
 * request path into the docs folder, answers with the file and its content type, falls back to
 * index.html for folders, and returns 404 otherwise. Stop clears the field and closes the
 * listener, which makes the pending GetContextAsync throw and ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace ZalnoNia
{
    /// <summary>
    /// Serves the user guide shipped in the "docs" folder beside the program over HTTP on the
    /// loopback address, so the help pages open in the built-in browser.
    /// </summary>
    public static class DocumentationServer
    {
        const int Port = 8755;
        static HttpListener s_Listener;

        static string BaseUrl => "http://127.0.0.1:" + Port + "/";

        static string DocsFolder => Path.Combine(AppContext.BaseDirectory, "docs");

        public static void Start()
        {
            if (s_Listener != null || !Directory.Exists(DocsFolder))
                return;
            try
            {
                s_Listener = new HttpListener();
                s_Listener.Prefixes.Add(BaseUrl);
                s_Listener.Start();
                // Serve is not awaited; it runs until the listener closes.
                Task.Run(Serve);
            }
            catch (Exception e)
            {
                Console.WriteLine("Documentation server failed to start: " + e.Message);
                // The field is reset, so a later Start can try again.
                s_Listener = null;
            }
        }

        public static void Stop()
        {
            HttpListener listener = s_Listener;
            // The field is cleared before Close, so Start can create a fresh listener afterwards.
            s_Listener = null;
            try { listener?.Close(); } catch (Exception) { }
        }

        static async Task Serve()
        {
            // Serve keeps its own reference, so a later Start with a new listener does not
            // redirect this loop.
            HttpListener listener = s_Listener;
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once the listener is closed, and the return then ends the
                // loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    // For example, "/guide/a%20b.html" becomes "guide/a b.html", and "/" becomes
                    // "", which resolves to the docs folder itself.
                    string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                    string path = Path.GetFullPath(Path.Combine(DocsFolder, relative));
                    if (Directory.Exists(path))
                        path = Path.Combine(path, "index.html");
                    // Only files inside the docs folder are served.
                    if (path.StartsWith(Path.GetFullPath(DocsFolder)) && File.Exists(path))
                    {
                        // The file is read whole, so ContentLength64 can be set before any bytes
                        // are written.
                        byte[] data = File.ReadAllBytes(path);
                        context.Response.ContentType = ContentTypeOf(path);
                        context.Response.ContentLength64 = data.Length;
                        await context.Response.OutputStream.WriteAsync(data, 0, data.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Documentation request failed: " + e.Message);
                }
                finally
                {
                    // Runs on every path, errors included, so no request is left open.
                    context.Response.Close();
                }
            }
        }

        static string ContentTypeOf(string path)
        {
            // Extensions are lowercased, so ".HTML" matches too; unknown ones are sent as
            // octet-stream.
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".css": return "text/css";
                case ".js": return "application/javascript";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".svg": return "image/svg+xml";
                default: return "application/octet-stream";
            }
        }
    }
}
