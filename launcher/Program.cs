// The start of the app on this machine, doing the device's part: Android gives the app its private
// folder, creates the launcher activity and runs its OnCreate on the main thread; the app then lives
// until it ends itself (Logoff) or standard input closes.
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms.Platform.Android;

class Program
{
    static void Main()
    {
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
        MainThread.Run(() =>
        {
            var activity = new ValviLin.Droid.MainActivity();
            typeof(ValviLin.Droid.MainActivity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(activity, new object[] { null });
        });
        while (Console.ReadLine() != null)
        {
        }
    }
}
