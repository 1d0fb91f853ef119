/*
 * Reads a crash log from isolated storage, plus the local playlist when a log exists, and POSTs
 * them as form fields to a reporting server, raising ErrorHandler once when sending starts and
 * once when it ends. Report gathers the data into fields, starts the request stream and raises the
 * start notice. RequestStreamCallback writes the body and asks for the response, and
 * ResponseCallback raises the end notice. A single ErrArgs instance carries the Handled flag for
 * every notice.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Net;
using System.Windows;

namespace WPPlayer {
    /// <summary>
    /// Handled is false when a report has started sending, and true once the server's response has
    /// arrived or the sending has failed.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        public bool Handled;
        public ErrorEventArgs()
        { }
    }

    public class ErrorReport
    {
        /// <summary>
        /// Shared by all three notices, so a handler sees Handled change from false to true on the
        /// same object.
        /// </summary>
        private ErrorEventArgs ErrArgs = new ErrorEventArgs();
        public EventHandler ErrorHandler;
        /// <summary>
        /// Stays empty when no log exists, yet it is still sent as the message field.
        /// </summary>
        private string errorLog = "";
        /// <summary>
        /// Stays null unless both the log and the playlist exist, and then the playlist field is
        /// left out of the body.
        /// </summary>
        private string postdata;
        private string url = "http://reports.example/debug/debuger.php";
        private string subject = "WP PLayer app has crashed!";

        public void Report()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The playlist is read only inside this branch, so it is sent only together with a
                // crash log.
                if (store.FileExists("error_log"))
                {
                    // Any failure here leaves whatever was already read, and the request is still
                    // sent.
                    try
                    {
                        using (var reader = new StreamReader(store.OpenFile("error_log", FileMode.Open, FileAccess.Read)))
                        {
                            errorLog = reader.ReadToEnd();
                        }
                        // Removing the log means a later Report call finds nothing and sends an
                        // empty message.
                        store.DeleteFile("error_log");

                        if (store.FileExists("localplaylist.xml"))
                        {
                            using (var isfs = new IsolatedStorageFileStream("localplaylist.xml",
                                                                         FileMode.Open, store))
                            {
                                using (var reader = new StreamReader(isfs))
                                {
                                    // The Base64 text contains '+', '/' and '=', which is why it
                                    // is URL-encoded again when written to the body.
                                    postdata = Convert.ToBase64String(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                                }
                            }
                        }
                    }
                    catch
                    { }
                }
            }

            var httpWebRequest = WebRequest.Create(new Uri(url)) as HttpWebRequest;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            // The request is passed as the async state so the callback can finish it.
            httpWebRequest.BeginGetRequestStream(new AsyncCallback(RequestStreamCallback), httpWebRequest);

            //Сообщить об отправке
            ErrArgs.Handled = false;
            // This start notice is raised after the request stream has been requested, not before.
            if (ErrorHandler != null)
            {
                ErrorHandler(this, ErrArgs);
            }
        }

        private void RequestStreamCallback(IAsyncResult result)
        {
            var webRequest = result.AsyncState as HttpWebRequest;
            Stream stream;
            try
            {
                // Throws WebException when there is no network.
                stream = webRequest.EndGetRequestStream(result);
            }
            catch (WebException)
            {
                // No network: the sending ends here.
                ErrArgs.Handled = true;
                if (ErrorHandler != null)
                {
                    ErrorHandler(this, ErrArgs);
                }
                return;
            }
            using (stream)
            {
                using (var streamWriter = new StreamWriter(stream))
                {
                    // Example body: "message=<encoded log>&subject=<subject>", with
                    // "&playlist=<encoded Base64>" added when postdata is set.
                    streamWriter.Write("message=" + HttpUtility.UrlEncode(errorLog) + "&subject=" + subject);
                    if (!String.IsNullOrEmpty(postdata))
                    {
                        streamWriter.Write("&playlist=" + HttpUtility.UrlEncode(postdata));
                    }
                    streamWriter.Flush();
                } 
            }
            // The response is awaited only after the writer and stream are disposed, so the body
            // is complete.
            webRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), webRequest);
        }

        private void ResponseCallback(IAsyncResult result)
        {
            var webRequest = result.AsyncState as HttpWebRequest;
            // EndGetResponse throws when the request fails or the server answers with an error
            // status; Handled = true is raised either way, so the sending ends.
            try
            {
                // The response body is never read; these usings only open and dispose the
                // response.
                using (WebResponse httpWebResponse = webRequest.EndGetResponse(result))
                using (Stream response = httpWebResponse.GetResponseStream())
                using (StreamReader streamReader = new StreamReader(response))
                { }
            }
            catch (WebException)
            { }
            
            //Сообщить об отправке
            ErrArgs.Handled = true;
            if (ErrorHandler != null)
            {
                ErrorHandler(this, ErrArgs);
            }
        }
    }
}
