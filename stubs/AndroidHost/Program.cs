// Stand-in for the Android system's part in running the app: it creates the Application and calls
// OnCreate, creates MainActivity and calls OnCreate, OnStart and OnResume, then runs the main
// thread's queue and prints the page shown whenever it changes. At the end of standard input it
// calls OnPause and exits.
using System;
using System.Linq;
using System.Threading;
using Droid;
using TurboVUiForms;
using Xamarin.Forms;

namespace TurboVUi.AndroidHost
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
                while (Console.In.ReadLine() != null) { }
                inputEnded = true;
            }) { IsBackground = true }.Start();

            Page shown = null;
            do
            {
                host.RunNext(100);
                Page current = (Application.Current?.MainPage as NavigationPage)?.CurrentPage ?? Application.Current?.MainPage;
                if (current != null && current != shown)
                {
                    shown = current;
                    host.Print(PageText.Describe(current));
                }
            } while (!inputEnded || host.RunNext(0));
            host.Pause();
            host.RunPending();
            return 0;
        }
    }
}
