/*
 * Hosts the transcription service as a CoreWCF NetTcp server on the loopback address, and defines
 * the data contracts it exchanges. Main reads the /log=path and /port=number arguments first,
 * because StartTranscriptionServer reads m_Port both to bind the listener and to build the
 * endpoint address. The host starts without blocking, so Main then sleeps forever to keep the
 * process alive. Clients call TranscribeWav to get TranscriptionSegment results and poll
 * GetUpdates for TranscriptionUpdate progress and errors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using System.Threading;
using CoreWCF;
using CoreWCF.Channels;
using CoreWCF.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Whisper.net;

namespace TranscriptionHost
{
    #region Data Contracts

    /// <summary>
    /// One recognized segment returned by TranscribeWav, with Start and End in seconds from the
    /// beginning of the audio. Its namespace differs from that of the update types, so a client
    /// contract must match each one separately.
    /// </summary>
    [DataContract(Namespace = "urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class TranscriptionSegment
    {
        [DataMember]
        public double Start { get; set; }

        [DataMember]
        public double End { get; set; }

        [DataMember]
        public string Text { get; set; }
    }

    /// <summary>
    /// One progress or error event, queued by the service and drained by GetUpdates. Transcription
    /// updates carry Progress on a scale from 0 to MaxProgress, and the service sets MaxProgress to
    /// 100 for every one of them. Error updates leave both numbers at 0 and fill ErrorMessage.
    /// </summary>
    [DataContract(Namespace = "urn:zalralio:transcription:a1b2c3d4-e5f6-7890-abcd-ef0123456789")]
    public class TranscriptionUpdate
    {
        [DataMember]
        public TranscriptionUpdateType Type { get; set; }

        [DataMember]
        public int Progress { get; set; }

        [DataMember]
        public int MaxProgress { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Serialized by member name through EnumMember, so renaming a member changes what clients
    /// receive.
    /// </summary>
    [DataContract(Namespace = "urn:zalralio:transcription:a1b2c3d4-e5f6-7890-abcd-ef0123456789")]
    public enum TranscriptionUpdateType
    {
        [EnumMember]
        Error,
        [EnumMember]
        Transcription
    }

    #endregion

    class Program
    {
        /// <summary>
        /// Default port, replaced by /port before the server starts. It is kept as text and parsed
        /// only in StartTranscriptionServer.
        /// </summary>
        private static string m_Port = "8735";
        /// <summary>
        /// Path segment of the endpoint address, and a client must use the same value.
        /// </summary>
        private static string m_ServiceGuid = "B7C3D1E2-8F4A-4D6B-9E5C-1A2B3C4D5E6F";
        private static WebApplication m_App = null;

        public static void Main(params String[] args)
        {
            if (args != null)
            {
                foreach (string param in args)
                {
                    // Arguments take the form /key=value, so "/port=9000" splits into "/port" and
                    // "9000". Arguments without '=' and unknown keys are ignored, and only the
                    // text between the first and second '=' is used as the value.
                    string[] splitParam = param.Split(new char[] { '=' });
                    if (splitParam != null && splitParam.Length >= 2)
                    {
                        if (splitParam[0] == "/log")
                        {
                            try
                            {
                                // Force output stream = logPath
                                var outputStream = new FileStream(splitParam[1], FileMode.Create);
                                // FileMode.Create truncates an existing log. AutoFlush sends each
                                // line straight to the file, and both stdout and stderr are
                                // redirected to it.
                                StreamWriter writer = new StreamWriter(outputStream);
                                writer.AutoFlush = true;
                                Console.SetOut(writer);
                                Console.SetError(writer);
                            }
                            catch (Exception ex)
                            {
                                // If the log file can't be opened, output stays on the original
                                // console and startup continues.
                                Console.WriteLine(ex.Message);
                            }
                        }
                        else if (splitParam[0] == "/port")
                        {
                            // The value isn't checked here; a non-numeric value makes int.Parse
                            // throw in StartTranscriptionServer, which logs the failure while Main
                            // keeps running.
                            m_Port = splitParam[1];
                            Console.WriteLine("Using port: " + m_Port);
                        }
                    }
                }
            }

            Console.WriteLine("Starting transcription service");
            StartTranscriptionServer();

            // m_App.Start returns once the host is running, so this loop keeps the process alive,
            // whether or not the server started.
            while (true)
            {
                Thread.Sleep(10000);
            }
        }

        private static void StartTranscriptionServer()
        {
            try
            {
                Console.WriteLine("Creating CoreWCF NetTcp host for TranscriptionService...");
                int port = int.Parse(m_Port);

                var bld = WebApplication.CreateBuilder();
                bld.WebHost.UseUrls();
                bld.WebHost.UseNetTcp(IPAddress.Loopback, port);

                bld.Services.AddServiceModelServices();
                bld.Services.AddServiceModelMetadata();
                bld.Services.AddSingleton<TranscriptionService>();

                Console.WriteLine("Building application...");
                m_App = bld.Build();

                m_App.UseServiceModel(serviceBuilder =>
                {
                    serviceBuilder.AddService<TranscriptionService>(serviceOptions =>
                    {
                        serviceOptions.DebugBehavior.IncludeExceptionDetailInFaults = true;
                    });

                    // ReceiveTimeout at MaxValue keeps a session open between GetUpdates polls and
                    // through a long TranscribeWav call. OpenTimeout limits opening a connection
                    // to 5 seconds.
                    var netTcpBinding = new NetTcpBinding(SecurityMode.None);
                    netTcpBinding.ReceiveTimeout = TimeSpan.MaxValue;
                    netTcpBinding.SendTimeout = TimeSpan.MaxValue;
                    netTcpBinding.OpenTimeout = new TimeSpan(0, 0, 5);
                    // Size limits are set to int.MaxValue (2147483647) so that a large segment
                    // array isn't rejected, with at most 64 connections.
                    netTcpBinding.MaxBufferSize = int.MaxValue;
                    netTcpBinding.MaxBufferPoolSize = 2147483647;
                    netTcpBinding.MaxReceivedMessageSize = 2147483647;
                    netTcpBinding.MaxConnections = 64;

                    string endpoint = m_ServiceGuid + "/Transcription/";
                    serviceBuilder.AddServiceEndpoint<TranscriptionService, ITranscriptionService>(netTcpBinding, "net.tcp://127.0.0.1:" + m_Port + "/" + endpoint);

                    Console.WriteLine("NetTcp endpoint: net.tcp://127.0.0.1:" + m_Port + "/" + endpoint);
                });

                Console.WriteLine("Starting service...");
                m_App.Start();

                Thread.Sleep(1000);
                Console.WriteLine("Transcription service started successfully! Listening on NetTcp port " + m_Port);
            }
            catch (Exception ex)
            {
                // Startup failures are only logged, including up to two levels of inner exception,
                // and control then returns to Main.
                Console.WriteLine("FATAL ERROR: Failed to start transcription server");
                Console.WriteLine("Exception: " + ex.GetType().Name);
                Console.WriteLine("Message: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner Exception: " + ex.InnerException.Message);
                    if (ex.InnerException.InnerException != null)
                    {
                        Console.WriteLine("Inner Inner Exception: " + ex.InnerException.InnerException.Message);
                    }
                }
                Console.WriteLine("Stack trace: " + ex.StackTrace);
            }
        }
    }

    [System.ServiceModel.ServiceContract]
    public interface ITranscriptionService
    {
        [System.ServiceModel.OperationContract]
        TranscriptionSegment[] TranscribeWav(string wavPath, string modelPath, string language);

        [System.ServiceModel.OperationContract]
        TranscriptionUpdate[] GetUpdates();

        [System.ServiceModel.OperationContract]
        string GetVersion();
    }
}
