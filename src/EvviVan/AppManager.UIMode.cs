namespace EvviVan
{
    public partial class AppManager
    {
        // The screens SetUIMode switches between. Unknown is first (the default) and means
        // "work out the screen from the app's state".
        public enum UIMode
        {
            Unknown,
            Startup,
            BirthDate,
            FirstTime,
            Message,
            Main,
            Recording,
            Review,
            Video,
            Menu
        }
    }
}
