namespace ValviLin
{
    /// <summary>
    /// Where the SQLite files live and which platform binding opens them; each head implements it
    /// (Droid/Config.cs) and the rules fetch it through DependencyService.
    /// </summary>
    public interface IConfig
    {
        string DiretorioSQLite { get; }
        SQLite.Net.Interop.ISQLitePlatform Plataforma { get; }
    }
}
