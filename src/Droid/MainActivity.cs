/*
 * Android entry activity for the Forms app. It loads the states and cities text asset into
 * Globais.Estados first, then sets up the tab and toolbar layouts, Forms and the shared
 * Application.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using ValviLin.Regras;
using System.IO;

namespace ValviLin.Droid
{
    /// <summary>
    /// Screen size and orientation changes are handled in place, so rotating the device does not
    /// recreate the activity or rerun OnCreate.
    /// </summary>
    [Activity(Label = "ValviLin", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            //DIRETÓRIO DO PROJETO ANDROID
            using (StreamReader sr = new StreamReader(Assets.Open("estados_cidades.txt")))
            {
                // The whole asset is read into a global string before the Forms app starts, so
                // shared code can use it from the first page.
                Globais.Estados = sr.ReadToEnd();
            }


            // These must be set before base.OnCreate, because the AppCompat activity inflates the
            // tab and toolbar layouts there.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;


            base.OnCreate(bundle);

            global::Xamarin.Forms.Forms.Init(this, bundle);

            LoadApplication(new Application());
        }


        
    }
}
