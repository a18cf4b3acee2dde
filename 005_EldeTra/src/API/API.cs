/*
 * Hosts the HTTP service inside the application. AppHost is a ServiceStack self-host that finds
 * its services by scanning the assembly that holds GeckoAPI. API starts that host on a URL and
 * later disposes it. Both API methods catch every exception and pass its text to ShowError instead
 * of throwing. APITester calls FxAPI directly, without HTTP, and shows the connected instruments
 * in a message box.
 */
using EldeTra.Core;
using NLog;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace EldeTra.API
{
    public class AppHost : AppSelfHostBase
    {
        /// <summary>
        /// The first argument is the service name. Passing GeckoAPI's assembly makes ServiceStack
        /// register the Service classes and request DTO routes declared in that assembly.
        /// </summary>
        public AppHost() : base("HttpListener Self-Host", typeof(GeckoAPI).Assembly) { }

        /// <summary>
        /// Nothing is registered in the Funq container, so services get no injected dependencies
        /// and build what they need themselves.
        /// </summary>
        public override void Configure(Funq.Container container)
        {

        }
    }

    public class API
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the host started by Activate until Deactivate disposes it. Because the field is
        /// static, a later successful Activate overwrites the reference.
        /// </summary>
        private static ServiceStackHost _appHost;

        public static void Activate(string url)
        {
            try
            {
                // A null url becomes an empty string before Start. The error text below still
                // shows the original value, which prints as empty for null.
                string urlString = url == null ? "" : url;
                _appHost = new AppHost().Init().Start(urlString);
            }
            catch (Exception e)
            {
                // A failure in either Init or Start is reported as the URL being in use, with the
                // exception message on a new line. Because the assignment never ran, the field
                // keeps its previous value.
                ShowError("API: URL " + url + " is already used. Please select another URL (or port) and restart Gecko software to use API." + System.Environment.NewLine + e.Message);
            }
        }

        public static void Deactivate()
        {
            try
            {
                // Lets Deactivate be called even when Activate never succeeded.
                if (_appHost != null)
                {
                    _appHost.Dispose();
                }
            }
            catch (Exception e)
            {
                ShowError("API: Could not stop the service." + System.Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// The error is logged, and shown in a dialog where the main window is. The dialog is shown
        /// by a method of its own, so Activate and Deactivate also run where WPF is absent (the
        /// tests).
        /// </summary>
        private static void ShowError(string message)
        {
            Logger.Error(message);
            if (Controller.Instance.HasMainWindow)
            {
                ShowDialog(message);
            }
        }

        private static void ShowDialog(string message)
        {
            System.Windows.MessageBox.Show(message,
                                            "API error",
                                            System.Windows.MessageBoxButton.OK,
                                            System.Windows.MessageBoxImage.Error);
        }
    }

    public class APITester
    { 
        /// <summary>
        /// Builds one line per connected instrument using InstrumentInfo.ToString (model key and
        /// serial) and shows those lines in a message box. With no instruments the box text is
        /// empty.
        /// </summary>
        public static void DoTest()
        {
            string text = "";

            FxAPI api = new FxAPI();
            string appName = api.GetAppName();
            text = text + "AppName: " + appName + System.Environment.NewLine + System.Environment.NewLine;

            List<FxAPI.InstrumentInfo> instruments = api.GetConnectedInstruments();

            string infos = "";

            foreach (FxAPI.InstrumentInfo instrumentInfo in instruments)
            {
                infos += instrumentInfo.ToString() + " " + System.Environment.NewLine;
            }

            text = text + "Instruments: " + infos;

            MessageBox.Show(infos, "APITester", MessageBoxButton.OK, MessageBoxImage.Information);

        }
    }
}
