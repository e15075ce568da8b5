using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

[ServiceContract(Namespace = "http://nordelio.net/localhttpservice/2016")] // required but can be anything you want
public interface ILocalHttpService  // this should conform to WCF best standards, you can find more about it on the internet
{
    [OperationContract]
    [WebInvoke(Method = "GET",
               RequestFormat = WebMessageFormat.Json,
               BodyStyle = WebMessageBodyStyle.Bare,
               ResponseFormat = WebMessageFormat.Json,
               UriTemplate = "/ping/")] // you use this line to set the name of the function on the URL as well as how it gets parameters
    string Ping();

    [OperationContract]
    [WebInvoke(Method = "GET",
               RequestFormat = WebMessageFormat.Json,
               BodyStyle = WebMessageBodyStyle.Bare,
               ResponseFormat = WebMessageFormat.Json,
               UriTemplate = "/addvideo/?video_file={video_file}&title={title}&url={url}&desc={desc}")] // you use this line to set the name of the function on the URL as well as how it gets parameters
    string AddVideo(string video_file, string title, string url, string desc);

    [OperationContract]
    [WebInvoke(Method = "GET",
               RequestFormat = WebMessageFormat.Json,
               BodyStyle = WebMessageBodyStyle.Bare,
               ResponseFormat = WebMessageFormat.Json,
               UriTemplate = "/addencryptedvideo/?video_file={video_file}&title={title}&url={url}&desc={desc}")] // you use this line to set the name of the function on the URL as well as how it gets parameters
    string AddEncryptedVideo(string video_file, string title, string url, string desc);

    [OperationContract]
    [WebInvoke(Method = "GET",
               RequestFormat = WebMessageFormat.Json,
               BodyStyle = WebMessageBodyStyle.Bare,
               ResponseFormat = WebMessageFormat.Json,
               UriTemplate = "/startindexing/")] // you use this line to set the name of the function on the URL as well as how it gets parameters
    void StartIndexing();

    [OperationContract]
    [WebInvoke(Method = "GET",
               RequestFormat = WebMessageFormat.Json,
               BodyStyle = WebMessageBodyStyle.Bare,
               ResponseFormat = WebMessageFormat.Json,
               UriTemplate = "/about/")] // you use this line to set the name of the function on the URL as well as how it gets parameters
    string About();
}

namespace ZalnoNia
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    public class LocalHttpService : ILocalHttpService
    {
        public string AddVideo(string path, string title, string url, string desc)
        {
            try
            {
                MainWindow.m_MainWindow.Service_AddVideoFile(path, title, url, desc, false);
                return "Queued:" + path;
            }
            catch( Exception ex)
            {
                return "Failed to add:" + path + "\nerror:" + ex.Message;
            }
        }

        public string AddEncryptedVideo(string path, string title, string url, string desc)
        {
            try
            {
                MainWindow.m_MainWindow.Service_AddEncryptedVideoFile(path, title, url, desc);
                return "Queued:" + path;
            }
            catch (Exception ex)
            {
                return "Failed to add encrypted:" + path + "\nerror:" + ex.Message;
            }
        }

        public void StartIndexing()
        {
            MainWindow.m_MainWindow.Service_StartIndexing();
        }

        public string Ping()
        {
            return "Hello world";
        }
         public string About() 
         { 
             return MainWindow.m_MainWindow.Service_About(); 
         } 
    }
}
