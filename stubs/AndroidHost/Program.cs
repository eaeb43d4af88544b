// Stand-in for the Android system's part in running the app: it creates the Application and calls
// OnCreate, creates MainActivity and calls OnCreate, OnStart and OnResume, then runs the main
// thread's queue and prints the page shown whenever it or its text changes. Each line of standard input is
// something the user does (see Commands.cs); at the end of standard input it calls OnPause and exits.
using System;
using System.Linq;
using System.Threading;
using Droid;
using TurboVUiForms;
using Xamarin.Forms;

namespace TurboVUiAndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            global::AndroidHost host = global::AndroidHost.Current;
            host.CreateApplication<TurboVUIAndroidApplication>();
            host.LaunchActivity<MainActivity>();

            bool inputEnded = false;
            new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    if (line.StartsWith("wait ")) Thread.Sleep(int.Parse(line.Substring(5)));
                    else
                    {
                        string command = line;
                        host.Post(() => Commands.Run(command, CurrentPage()));
                    }
                }
                inputEnded = true;
            }) { IsBackground = true }.Start();

            string shown = null;
            do
            {
                host.RunNext(100);
                Page current = CurrentPage();
                string text = current == null ? null : PageText.Describe(current);
                if (text != null && text != shown)
                {
                    shown = text;
                    host.Print(text);
                }
            } while (!inputEnded || host.RunNext(0));
            host.Pause();
            host.RunPending();
            // Ends the process even where the app left a foreground thread running (a headset's
            // serial-port reader).
            Environment.Exit(0);
            return 0;
        }

        private static Page CurrentPage()
        {
            return (Application.Current?.MainPage as NavigationPage)?.CurrentPage ?? Application.Current?.MainPage;
        }
    }
}
