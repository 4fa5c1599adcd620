/*
 * Gives the shared code the Android SQLite settings through Xamarin.Forms DependencyService, which
 * the assembly attribute registers. Both properties are built lazily on first read and then
 * cached.
 */
using SQLite.Net.Interop;
using SQLite.Net.Platform.XamarinAndroid;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(ValviLin.Droid.Config))]

namespace ValviLin.Droid
{
    public class Config : IConfig
    {
        private string _diretorioSQLite;
        public string DiretorioSQLite
        {
            get
            {
                // An empty or null value is filled from the Personal special folder, the directory
                // where the database file lives.
                if (string.IsNullOrEmpty(_diretorioSQLite))
                    _diretorioSQLite = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return _diretorioSQLite;
            }

        }


        private ISQLitePlatform _plataforma;
        public ISQLitePlatform Plataforma
        {
            get
            {
                if (_plataforma == null)
                {
                    // One Android SQLite platform instance is created and reused on every later
                    // read.
                    _plataforma = new SQLitePlatformAndroid();
                }

                return _plataforma;
            }
        }

    }
}
